/*
 * Modbus contracts: a packet builder and checker, a read and write interface for registers and
 * coils, the function code bytes, and a raw byte transport.
 */
namespace ZALVARO
{
    /// <summary>
    /// Builds request byte arrays for register and coil operations, and checks and unpacks received
    /// buffers given by offset and count.
    /// </summary>
    interface IMakePacket
    {
        byte[] MakeReqReadMultiRegister(int addr, int len);
        byte[] MakeReqWriteMultiRegister(int addr, byte[] content);
        byte[] MakeReqReadMultiCoils(int addr, int len);
        byte[] MakeReqReadMultiCoilsReadOnly(int addr, int len);
        byte[] MakeReqWriteCoil(int addr, bool value);

        bool CheckPacket(byte[] buf, int offset, int count);
        byte[] GetReadResult(byte[] buf, int offset, int count);
    };

    public interface IModbus
    {
        byte[] ReadMultipleRegisters(int addr, int len);
        bool WriteMultipleRegisters(int addr, byte[] content);
        byte[] ReadMultipleCoils(int addr, int len);
        bool WriteSingleCoil(int addr, bool val);
    };

    /// <summary>
    /// The values are the standard Modbus function code bytes, stored as a byte.
    /// </summary>
    public enum FunctionCode : byte
    {
        ReadCoils = 0x01,
        ReadDiscreteInputs = 0x02,
        ReadHoldingRegisters = 0x03,
        ReadInputRegisters = 0x04,
        WriteSingleCoil = 0x05,
        WriteSingleRegister = 0x06,
        WriteMultipleCoils = 0x0F,
        WriteMultipleRegisters = 0x10,
    };

    interface IDataIO
    {
        int Read(byte[] buf, int offset, int count);
        void Write(byte[] buf, int offset, int count);
    };
}
