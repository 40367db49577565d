/*
 * Measures wall-clock time since construction or the last Reset, either as truncated whole
 * milliseconds or as a TimeSpan.
 */
using System;

namespace ZALVARO
{
    public class VTimer
    {
        public VTimer()
        {
            m_startTime = DateTime.Now;
        }

        public long GetTicks()
        {
            return (long)(DateTime.Now - m_startTime).TotalMilliseconds;
        }

        public TimeSpan GetPassTime()
        {
            return DateTime.Now - m_startTime;
        }

        public void Reset()
        {
            m_startTime = DateTime.Now;
        }

        DateTime m_startTime;
    }
}
