/*
 * Carries a play score and rating-prompt dates and flags set through the constructor; the
 * next-rate date, first-day flag and first-day date default to 0, false and 0.
 */
namespace calrario.model
{
    public class RateModel
    {
        public int PlayScore { get; set; }
        public bool RatedBefore { get; set; }
        public double NextRateDate { get; set; }
        public double FirstDayDate { get; set; }
        public bool IsFirstDay { get; set; }

        public RateModel(int playScore, bool ratedBefore, double nextRateDate = 0, bool isFirstDay = false, double firstDayDate = 0)
        {
            this.PlayScore = playScore;
            this.RatedBefore = ratedBefore;
            this.NextRateDate = nextRateDate;
            this.IsFirstDay = isFirstDay;
            this.FirstDayDate = firstDayDate;
        }
    }
}
