// Stand-in for the host program's machine-management SDK (not available here): the host's
// message texts.
namespace ValviVik.ATR.MachineManagement.Messaging
{
    public static class CommonResources
    {
        public static class ATRMessage
        {
            public static string Unable_to_parse_bin_format
            {
                get { return "Unable to parse bin format"; }
            }
        }
    }
}
