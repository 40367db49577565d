/*
 * Owns a MySqlTransaction until Commit or Rollback runs once, after which later calls do nothing.
 * Dispose rolls back only if neither has run, so in a using block that commits at its end, leaving
 * early rolls back.
 */
using System;
using MySql.Data.MySqlClient;

namespace ZALVARO
{
    public class VTransaction : IDisposable
    {
        private MySqlTransaction m_trans;
        public VTransaction(MySqlTransaction trans)
        {
            m_trans = trans;
        }
        ~VTransaction()
        {

        }

        public void Commit()
        {
            if (m_trans != null)
            {
                m_trans.Commit();
                m_trans = null;
            }
        }

        public void Rollback()
        {
            if (m_trans != null)
            {
                m_trans.Rollback();
                m_trans = null;
            }
        }

        public void Dispose()
        {
            if (m_trans != null)
            {
                m_trans.Rollback();
                m_trans = null;
            }
        }
    }
}
