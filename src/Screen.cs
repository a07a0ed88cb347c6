/*
 * Pairs a screen kind with slots for the three monitor kinds; the constructor sets only the kind
 * and leaves every monitor null.
 */
using System.Windows.Forms;

namespace EvnoDor
{
    class Screen
    {
        public ScreenType ScreenType;
        public MonitorCPU MonitorCPU;
        public MonitorSpace MonitorSpace;
        public MonitorSpeedFan MonitorSpeedFan;

        public Screen(ScreenType screenType)
        {
            ScreenType = screenType;
        }
    }

    public enum ScreenType
    {
        MonitorCPU,
        MonitorSpace,
        MonitorSpeedFan
    }
}
