/*
 * Exposes two fixed GUID strings as public, non-readonly static fields.
 */
namespace ConverterCommunicationModels
{
    public class ComGUIDs
    {
        public static string MessageGUID = "52866A11-9105-4DB0-A99A-5E87DE01D7E3";
        public static string PresenceGUID = "C3AE98DC-934C-4E33-AFD4-19AD2E6E0B60";
    }
}
