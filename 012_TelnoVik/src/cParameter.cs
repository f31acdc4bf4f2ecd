/*
 * Key and value text pair held in ParamList lists.
 */
namespace TelnoVik
{
    [System.Serializable]
    public class cParameter
    {
        public string ParamKey;
        public string ParamValue;
    }
}
