/*
 * Carries the completion state, a success code and the next date of a rating prompt, all set
 * through the constructor.
 */
namespace calrario.model
{
    public class RateMeModel
    {
        public int Success { get; set; }
        public bool Completed { get; set; }
        public double NextDate { get; set; }

        public RateMeModel(bool completed, int success, double nextDate)
        {
            this.Completed = completed;
            this.Success = success;
            this.NextDate = nextDate;
        }
    }
}
