/*
 * An exception that carries an integer error code next to its message; Code returns the value
 * given to the constructor.
 */
using System;

namespace ZALVARO
{
    public class VException : System.Exception
    {
        public const int ERROR_101 = 101;
        private int m_code;
        public VException(int code, string message)
            :
            base(message)
        {
            m_code = code;
        }
        public int Code
        {
            get
            {
                return m_code;
            }
        }
    }
}
