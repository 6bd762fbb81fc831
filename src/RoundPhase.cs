namespace Active_Fishing
{
    // A fight round: the fish moves to its side, then the player acts.
    internal enum RoundPhase
    {
        Move,
        Act
    }
}
