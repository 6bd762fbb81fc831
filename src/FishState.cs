namespace Active_Fishing
{
    // Where the minigame stands: Idle while the game's own fishing runs, Intro for the hooked
    // banner, Active on the timing bar, Paused while the player can't take input, Mash, Fight
    // rounds, Finish while the catch is hauled in, and Result while the outcome shows.
    internal enum FishState
    {
        Idle,
        Intro,
        Active,
        Paused,
        Mash,
        Fight,
        Finish,
        Result
    }
}
