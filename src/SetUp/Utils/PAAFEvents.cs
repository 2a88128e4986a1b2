namespace SetUp.Utils
{
    // This file define the PAAF event numbers
    public class PAAFEvents
    {
        public PAAFEvents() { }
        /// <summary>
        /// Static fields rather than constants, so the numbers are read at run time.
        /// </summary>
        public static ushort PAAFUpgraderBoarded = 35;
        public static ushort PAAFUpgraderNotBoarded = 36;

    }
}
