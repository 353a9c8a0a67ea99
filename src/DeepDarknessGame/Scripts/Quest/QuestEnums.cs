namespace DeepDarknessGame.Scripts.Quest
{
    // Quest draws these by count, so values run from 0 with no gaps.
    public enum QuestAction
    {
        Recupérer,
        Tuer
    }

    public enum QuestItem
    {
        Potion,
        Os,
        Clef,
        Piece
    }

    public enum QuestEnemy
    {
        Goblin,
        Slime,
        Squelette,
        Fire
    }
}
