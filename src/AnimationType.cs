namespace AvatarPlatformer
{
    /// <summary>
    /// The slots of Player's clips. Idle has no clip of its own and shares Shove's slot, the one
    /// clip that is loaded and never otherwise played.
    /// </summary>
    public enum AnimationType
    {
        Run, Jump, Slide, Fall, Die, Shove, Winning, Wall,
        Idle = Shove
    }
}
