namespace CrossingSouls.Arcade.Bikes
{
    /// <summary>
    /// What fills one lane of an obstacle row (ObstacleInfo); None leaves the lane free.
    /// </summary>
    public enum ObstacleType
    {
        None,
        Slope,
        SlopeGround,
        BarrierSignBig,
        RockPileBig
    }
}
