/*
 * Callback contract that receives a VWriteParam through onModbusWrite.
 */
namespace ZALVARO
{
    public interface IModbusWriteProc
    {
        void onModbusWrite(VWriteParam param);
    };
}
