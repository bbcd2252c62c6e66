/*
 * Control states numbered 0 to 23, with MaxState after them.
 */
namespace TileDashboard.TileService
{
    public enum ControlState
    {
        State0 = 0,
        State1 = 1,
        State2 = 2,

        /// <summary>
        /// Later members count up implicitly from State2, so State23 is 23.
        /// </summary>
        State3,
        State4,
        State5,
        State6,
        State7,
        State8,
        State9,
        State10,
        State11,
        State12,
        State13,
        State14,
        State15,
        State16,
        State17,
        State18,
        State19,
        State20,
        State21,
        State22,
        State23,

        /// <summary>
        /// MaxState is 24, one past the last state.
        /// </summary>
        MaxState
    }
}
