/*
 * Answers each HTTP request: a query field Cmd equal to Alarm returns the gatherer's alarm JSON,
 * and anything else gets a fixed status reply.
 */
using System;

namespace ZALVARO
{
    public class VHttpHandler : IHttpRequest
    {
        VGather m_gather;

        public VHttpHandler(VGather gather)
        {
            this.m_gather = gather;
        }

        public string Handle(VHttpRequest req)
        {
            if ("Alarm".Equals(req.readQueryField("Cmd"))){
                return m_gather.GetAlarm();
            }
            else
            {
                return "{\"Status\":0}";
            }
        }
    }
}
