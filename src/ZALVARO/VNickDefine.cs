/*
 * Pairs a nickname with a real name: string conversion gives the nickname and RealName gives the
 * other name.
 */
namespace ZALVARO
{
    public class VNickDefine
    {
        private string m_realName;
        private string m_nickName;

        public VNickDefine(string nick, string real)
        {
            m_realName = real;
            m_nickName = nick;
        }

        public override string ToString()
        {
            return m_nickName;
        }

        public string RealName
        {
            get { return m_realName; }
        }
    }
}
