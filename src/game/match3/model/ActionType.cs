namespace Assets.game.match3.model
{
    /// <summary>
    /// What is done to an element or a cell: the key of element rules, effect rules, scores and
    /// recorded actions.
    /// </summary>
    public enum ActionType
    {
        None,
        Move,
        Switch,
        Swap,
        Compare,
        Activate,
        Interact,
        Preparing,
        Create,
        Destroy,
        Clear,
        Teleport,
        Damage,
        GetDamage,
        Cooldown,
        CreateEffect,
        DestroyEffect,
        SetAsTarget,
        BoosterCreate,
        BoosterActivate,
        BoosterDestroy
    }
}
