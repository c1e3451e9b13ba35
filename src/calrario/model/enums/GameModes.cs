namespace calrario.model.enums
{
    public enum GameModes
    {
        MULTI
    }
}
