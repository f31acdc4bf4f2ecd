/*
 * A filter made of a list of conditions, each with denom, param and a list of values.
 */
using System.Collections.Generic;

namespace ARM
{
    public class ViewTreeFilter
    {
        public List<ViewTreeFilterCond> cond;
    }


    public class ViewTreeFilterCond
    {
        public string denom;
        public string param;
        public List<string> val;
    }
}
