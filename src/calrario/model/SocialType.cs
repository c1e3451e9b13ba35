namespace calrario.model
{
    public static class SocialType
    {
        public const int REQUEST_FRIENDSHIP = 1;
        public const int CANCEL_FRIENDSHIP = 2;
        public const int APPROVE_FRIENDSHIP = 3;
        public const int DECLINE_FRIENDSHIP = 4;
        public const int BLOCK_PLAYER = 5;
        public const int UNBLOCK_PLAYER = 6;
    }
}
