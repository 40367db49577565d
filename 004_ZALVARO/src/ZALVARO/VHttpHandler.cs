using System;

namespace ZALVARO
{
    /// <summary>
    /// Answers local web queries by delegating to the VGather it was built with.
    /// </summary>
    public class VHttpHandler : IHttpRequest
    {
        VGather m_ms;

        public VHttpHandler(VGather ms)
        {
            this.m_ms = ms;
        }

        public string Handle(VHttpRequest req)
        {
            // Only Cmd=Alarm returns the alarm list; any other command gets a bare status object.
            if ("Alarm".Equals(req.readQueryField("Cmd"))){
                string sr = m_ms.GetAlarm();
                return sr;
            }
            else
            {
                return "{\"Status\":0}";
            }
        }
    }
}
