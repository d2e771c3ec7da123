namespace NahimicController
{
    public enum AudioType
    {
        Music = 0,
        Gaming = 1,
        Movie = 2,
        Com = 3,
        Shooter = 4,
        Strategy = 5,
        Roleplay = 6,
        Racing = 7,
        Off = 8,
        Null = 9,
    }
}
