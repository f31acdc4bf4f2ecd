/*
 * Loads the server's meter type list once into an id-to-name cache and maps a type id reported by
 * a device to an eMeterType2 by name prefix. Loading pages through results with the shared
 * cOffset, which is reset to zero for this and restored afterwards. An exception during loading
 * nulls the cache, so the next access retries.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ARM
{
    public partial class ClientAPI
    {

        Dictionary<int, string> meterTypes
        {
            get
            {
                if (mtypes != null)
                    return mtypes;
                var savedOffset = cOffset;
                try
                {
                    // Single-quoted JSON template; OFFSET and LIMIT are substituted for each page
                    // request.
                    string json =
                      "{\r\n"
                    + " 'filters':{\r\n"
                    + " 'offset':OFFSET,\r\n"
                    + " 'limit':LIMIT,\r\n"
                    + " 'order':'id',\r\n"
                    + " 'where':{},\r\n"
                    + " 'fields':[\r\n"
                    + " 'id',\r\n"
                    + " 'name'\r\n"
                    + " ]\r\n"
                    + " }\r\n"
                    + "}";

                    cOffset = 0;
                    mtypes = new Dictionary<int, string>();
                    dynamic reply = null;
                    do
                    {
                        // A failed request stops paging, but the rows gathered so far stay cached
                        // and are not reloaded.
                        if (!SendRequest(apiUrl, "meter-types/search", cPOST, json.Replace("OFFSET", cOffset.ToString()).Replace("LIMIT", cLimit.ToString()), out string r, false))
                            break;
                        reply = null;
                        try
                        {
                            reply = JsonConvert.DeserializeObject(r);
                        }
                        catch
                        {
                            reply = null;
                        }
                        dynamic data = reply == null ? null : reply["data"];
                        if (data == null)
                            break;
                        foreach (var element in data)
                        {
                            // Add throws on a duplicate id, which the outer catch turns into a
                            // null cache.
                            mtypes.Add(
                                Convert.ToInt32(element["id"]),
                                Convert.ToString(element["name"]));
                        }
                    } while (needDataRead(reply));
                }
                catch
                {
                    mtypes = null;
                }
                finally
                {
                    cOffset = savedOffset;
                }
                return mtypes;
            }
        }

        private eMeterType2 getMeterType(int typeFromDCU)
        {
            var mt = meterTypes;
            if (mt != null)
            {
                // An absent id yields the default pair with a null Value, so it maps to UNKNOWN.
                var mtd = mt.FirstOrDefault(x => x.Key == typeFromDCU);
                if (string.IsNullOrEmpty(mtd.Value))
                    return eMeterType2.UNKNOWN;
                // Longer prefixes must be tested first: "G150" also starts with "G1", so checking
                // "G1" earlier would return GAMA100 instead of G15; likewise NIK2104 and NIK2300
                // come before NIK.
                if (mtd.Value.StartsWith("G15"))
                    return eMeterType2.G15;
                if (mtd.Value.StartsWith("G35"))
                    return eMeterType2.G35;
                if (mtd.Value.StartsWith("G1"))
                    return eMeterType2.GAMA100;
                if (mtd.Value.StartsWith("G3"))
                    return eMeterType2.GAMA300;
                if (mtd.Value.StartsWith("NIK2104"))
                    return eMeterType2.NIK2104;
                if (mtd.Value.StartsWith("NIK2300"))
                    return eMeterType2.NIK2300;
                if (mtd.Value.StartsWith("NIK"))
                    return eMeterType2.NIK;
                
            }
            // Also reached when the cache could not be loaded or the name matches no prefix.
            return eMeterType2.UNKNOWN;
        }

    }
}
