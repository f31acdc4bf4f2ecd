/*
 * Holds a set of process-wide tables, each created empty when the class is first used. Any code
 * can read, fill or replace them through these public static fields, so they act as shared state,
 * and nothing here sets the order in which they are filled or read.
 */
using System.Collections;
using System.Data.OleDb;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;

namespace ARM
{
    public sealed class Lists
    {
        /// <summary>
        /// Hashtable keys and values are untyped objects, so readers must cast what they get back,
        /// and Add throws on a null or duplicate key.
        /// </summary>
        public static Hashtable HTXmlABBEA1_1Class = new Hashtable();
        public static Hashtable HTXmlABBAClass = new Hashtable();
        public static Hashtable HTXmlABBEA1_0Class = new Hashtable();
        public static Hashtable HTXmlParamEAlpha1_1Class = new Hashtable();
        public static Hashtable HTXmlParamAlphaClass = new Hashtable();
        public static Hashtable HTXmlParamEAlpha1_0Class = new Hashtable();
        public static Hashtable HTXmlParamSL7000Class = new Hashtable();
        public static Hashtable HTXmlParamZMDClass = new Hashtable();
        public static Hashtable HTXmlParamElvinClass = new Hashtable();
        public static Hashtable HTXmlParamEPQSClass = new Hashtable();
        public static Hashtable HTXmlParamKitSL1Class = new Hashtable();
        public static Hashtable HTXmlParamA1140Class = new Hashtable();
        public static Hashtable HTXmlParamA1800Class = new Hashtable();
        public static Hashtable HTXmlParamEnergo9Class = new Hashtable();
    }
}
