/*
 * Holds the fixed version text that goes into the utility's version string.
 */
namespace Lorlara.PowerAssist
{
    public class AltariaVersion
    {
        public const string AltariaVersionNumber = "2.0.0";
    }
}
