/*
 * Plain record of one HTTP request: URL, method, posted data, response, duration and time.
 */
using System;

namespace ZALVARO
{
    public class VHttpRequestLog
    {
        public String URL = "";
        public String METHOD = "";
        public String POSTDATA = "";

        public String RESPONSE = "";

        public TimeSpan COST;

        public DateTime TIME;
    }


}
