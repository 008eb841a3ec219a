namespace TheSwapper
{
    /// <summary>
    /// Colors for a light.
    /// </summary>
    public enum LightColorValue
    {
        DodgerBlue,
        Red
    }

    /// <summary>
    /// Type of obstacle area polygon.
    /// </summary>
    public enum ObstacleAreaPolygonType
    {
        Radiation,
        Vacuum,
        Electrity,
        Default,
    }

    /// <summary>
    /// Type of use indicator.
    /// </summary>
    public enum UseIndicatorMode
    {
        Ok,
        TextOk,
        Disabled,
        TextDisabled
    }

    /// <summary>
    /// Type of physics material.
    /// </summary>
    public enum PhysicsMaterialType
    {
        Default,
        Metallic,
        Concrete,
        SoftWet
    }

    /// <summary>
    /// Represents one of possible orb values.
    /// </summary>
    public enum OrbValue
    {
        /// <summary>
        /// Equals 1.
        /// </summary>
        One = 1,
        /// <summary>
        /// Equals 3.
        /// </summary>
        Three = 3,
        /// <summary>
        /// Equals 9.
        /// </summary>
        Nine = 9
    }

    /// <summary>
    /// Time inside a level.
    /// </summary>
    public enum TestDataTimeType
    {
        /// <summary>
        /// Time to open the log from the moment the game loads the level.
        /// </summary>
        TextLogOpenedTime,

        /// <summary>
        /// Time to find the log from the moment player can find it.
        /// </summary>
        TextLogFound,

        /// <summary>
        /// Time since the level becomes visible.
        /// </summary>
        GameBegin,

        /// <summary>
        /// Time since the game was continued.
        /// </summary>
        GameContinue,

        /// <summary>
        /// Time since the game returned back to menu.
        /// </summary>
        GameExitToDesktop = 3,
    }
}
