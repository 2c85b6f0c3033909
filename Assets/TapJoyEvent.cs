using System.Collections.Generic;

public static class TapJoyEvent
{
    /// <summary>
    /// The levels whose "af_level_achieved_{0}" event is sent.
    /// </summary>
    public static readonly List<int> APPSFLYER_UP_LEVELS = new List<int> { 5, 10, 15, 20, 25, 30 };
}
