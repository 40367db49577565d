using System;
using System.Net.Sockets;
using System.IO.Ports;

namespace ZALVARO
{
    /// <summary>
    /// Modbus communication tool class that encapsulates read and write register and coil operations.
    /// enable both serialport and tcp cs can use this module.
    /// </summary>
    public class ModbusTool
    {

        private readonly TcpClient tcpClient; // Used for Modbus TCP communication
        private readonly SerialPort serialPort; // Used for Modbus serial communication

        /// <summary>
        /// Keeps the caller's casing; every send compares it again through ToUpper, so "tcp" and
        /// "TCP" act alike.
        /// </summary>
        private readonly string connectionType;

        /// <summary>
        /// Constructor for establishing a connection with the Modbus device.
        /// enable both serialport and tcp cs can use this module.
        /// </summary>
        /// <param name="connectionType">The connection type, either "SERIALPORT" or "TCP".</param>
        /// <param name="portName">For serial port communication, the port name (e.g., "COM1").</param>
        /// <param name="baudRate">For serial port communication, the baud rate (e.g., 9600).</param>
        /// <param name="parity">For serial port communication, the parity (e.g., Parity.None).</param>
        /// <param name="dataBits">For serial port communication, the data bits (e.g., 8).</param>
        /// <param name="stopBits">For serial port communication, the stop bits (e.g., StopBits.One).</param>
        /// <param name="ipAddress">For TCP communication, the IP address of the Modbus device.</param>
        /// <param name="port">For TCP communication, the port number of the Modbus device (usually 502).</param>
        public ModbusTool(string connectionType, string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits, string ipAddress, int port)
        {
            // Determine the connection type and initialize the corresponding client object
            switch (connectionType.ToUpper())
            {
                // The port is opened here, so a missing or busy port makes the constructor throw
                // and no object is created.
                case "SERIALPORT":
                    serialPort = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
                    serialPort.Open();
                    this.connectionType = connectionType;
                    break;
                // TcpClient connects during construction; a host that cannot be reached throws
                // here, not on the first request.
                case "TCP":
                    tcpClient = new TcpClient(ipAddress, port);
                    this.connectionType = connectionType;
                    break;
                default:
                    throw new ArgumentException("Invalid connection type specified.");
            }
        }

        /// <summary>
        /// Reads the status of a coil from the Modbus device.
        /// </summary>
        /// <param name="slaveAddress">The slave address of the Modbus device.</param>
        /// <param name="coilAddress">The address of the coil to read.</param>
        /// <returns>The status of the coil (true or false).</returns>
        public bool ReadCoilStatus(byte slaveAddress, ushort coilAddress)
        {
            // Build the read coil status request
            byte[] request = BuildRequest(slaveAddress, FunctionCode.ReadCoils, coilAddress, 1);

            // Send the request and receive the response
            byte[] response = SendRequest(request);

            // Parse the response to determine the coil status
            bool value = response[3] == 1 ? true : false;
            // Only a data byte equal to exactly 1 counts as on; any other value reads as false.
            return value;
        }

        /// <summary>
        /// Writes a single coil value to the Modbus device.
        /// </summary>
        /// <param name="slaveAddress">The slave address of the Modbus device.</param>
        /// <param name="coilAddress">The address of the coil to write.</param>
        /// <param name="value">The value to write to the coil (true or false).</param>
        public void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value)
        {
            // Build the write single coil request: the value follows the address, 0xFF00 for on
            // and 0x0000 for off.
            byte[] request = BuildRequest(slaveAddress, FunctionCode.WriteSingleCoil, coilAddress, (ushort)(value ? 0xFF00 : 0x0000));

            // Send the request
            SendRequest(request);
        }

        /// <summary>
        /// Reads the statuses of multiple coils from the Modbus device.
        /// </summary>
        /// <param name="slaveAddress">The slave address of the Modbus device.</param>
        /// <param name="startAddress">The starting address of the coils.</param>
        /// <param name="numberOfPoints">The number of coils to read.</param>
        /// <returns>An array of coil statuses (true or false).</returns>
        public bool[] ReadCoilStatuses(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            // Build the read coil statuses request
            byte[] request = BuildRequest(slaveAddress, FunctionCode.ReadCoils, startAddress, numberOfPoints);

            // Send the request and receive the response
            byte[] response = SendRequest(request);

            // Parse the response to determine the coil statuses
            int numberOfBytes = response[2];
            // The result always has numberOfPoints entries, whatever the byte count in response[2]
            // says.
            bool[] coilStatuses = new bool[numberOfPoints];

            for (int i = 0; i < numberOfPoints; i++)
            {
                // Coils are packed lowest bit first, eight per byte, starting after three header
                // bytes. For example, i = 10 reads bit 2 of response[4]. A response shorter than 3
                // + (numberOfPoints + 7) / 8 bytes throws IndexOutOfRangeException.
                coilStatuses[i] = (response[3 + i / 8] >> (i % 8) & 1) == 1;
            }

            return coilStatuses;
        }

        /// <summary>
        /// Writes multiple coil values to the Modbus device.
        /// </summary>
        /// <param name="slaveAddress">The slave address of the Modbus device.</param>
        /// <param name="startAddress">The starting address of the coils.</param>
        /// <param name="values">The values to write to the coils (true or false).</param>
        public void WriteMultipleCoils(byte slaveAddress, ushort startAddress, bool[] values)
        {
            // An empty array gives zero points and zero packed bytes; the request is still sent.
            int numberOfPoints = values.Length;
            // Rounds up to whole bytes: 10 coils need 2 bytes, 16 coils need 2, 17 need 3.
            int numberOfBytes = (numberOfPoints % 8 == 0) ? (numberOfPoints / 8) : (numberOfPoints / 8 + 1);

            // Build the write multiple coils request: BuildRequest puts the address and count
            // first, then comes the byte count and the packed bits.
            byte[] requestData = new byte[1 + numberOfBytes];
            byte[] valueBytes = new byte[numberOfBytes];

            // Cast to a byte, so the count only fits up to 255 bytes, which is 2040 coils.
            requestData[0] = (byte)numberOfBytes;

            for (int i = 0; i < numberOfPoints; i++)
            {
                if (values[i])
                {
                    // Sets bit i % 8 of byte i / 8, the same lowest-bit-first packing that
                    // ReadCoilStatuses unpacks.
                    valueBytes[i / 8] |= (byte)(1 << (i % 8));
                }
            }

            // The packed bits start right after the byte count.
            Buffer.BlockCopy(valueBytes, 0, requestData, 1, numberOfBytes);

            byte[] request = BuildRequest(slaveAddress, FunctionCode.WriteMultipleCoils, startAddress, (ushort)numberOfPoints, requestData);

            // Send the request
            SendRequest(request);
        }

        /// <summary>
        /// Reads the value of a holding register from the Modbus device.
        /// </summary>
        /// <param name="slaveAddress">The slave address of the Modbus device.</param>
        /// <param name="registerAddress">The address of the holding register.</param>
        /// <returns>The value of the holding register.</returns>
        public ushort ReadHoldingRegister(byte slaveAddress, ushort registerAddress)
        {
            // Build the read holding register request
            byte[] request = BuildRequest(slaveAddress, FunctionCode.ReadHoldingRegisters, registerAddress, 1);

            // Send the request and receive the response
            byte[] response = SendRequest(request);

            // Parse the response to get the value of the holding register
            // Registers come high byte first.
            ushort value = (ushort)(response[3] << 8 | response[4]);

            return value;
        }

        /// <summary>
        /// Writes a value to a single holding register of the Modbus device.
        /// </summary>
        /// <param name="slaveAddress">The slave address of the Modbus device.</param>
        /// <param name="registerAddress">The address of the holding register.</param>
        /// <param name="value">The value to write to the holding register.</param>
        public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
        {
            // Build the write single register request: the value follows the address.
            byte[] request = BuildRequest(slaveAddress, FunctionCode.WriteSingleRegister, registerAddress, value);

            // Send the request
            SendRequest(request);
        }

        /// <summary>
        /// Reads the values of multiple holding registers from the Modbus device.
        /// </summary>
        /// <param name="slaveAddress">The slave address of the Modbus device.</param>
        /// <param name="startAddress">The starting address of the holding registers.</param>
        /// <param name="numberOfPoints">The number of holding registers to read.</param>
        /// <returns>An array of values from the holding registers.</returns>
        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            // Build the read holding registers request
            byte[] request = BuildRequest(slaveAddress, FunctionCode.ReadHoldingRegisters, startAddress, numberOfPoints);

            // Send the request and receive the response
            byte[] response = SendRequest(request);

            // Read but not used; the loop trusts numberOfPoints, not the byte count the device
            // sent.
            int numberOfBytes = response[2];
            ushort[] values = new ushort[numberOfPoints];

            for (int i = 0; i < numberOfPoints; i++)
            {
                // Register i starts at byte 3 + 2i. For example, register 2 reads bytes 7 and 8.
                // Two bytes per requested register must have arrived, high byte first, or the
                // read throws.
                values[i] = (ushort)(response[3 + i * 2] << 8 | response[4 + i * 2]);
            }

            return values;
        }

        /// <summary>
        /// Writes values to multiple holding registers of the Modbus device.
        /// </summary>
        /// <param name="slaveAddress">The slave address of the Modbus device.</param>
        /// <param name="startAddress">The starting address of the holding registers.</param>
        /// <param name="values">The values to write to the holding registers.</param>
        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] values)
        {
            int numberOfPoints = values.Length;
            // Two bytes per register. The byte count is stored in one byte after the address and
            // count, so more than 127 registers do not fit.
            int numberOfBytes = numberOfPoints * 2;

            // Build the write multiple registers request
            byte[] requestData = new byte[1 + numberOfBytes];
            requestData[0] = (byte)numberOfBytes;

            for (int i = 0; i < numberOfPoints; i++)
            {
                requestData[1 + i * 2] = (byte)(values[i] >> 8);
                requestData[2 + i * 2] = (byte)values[i];
            }

            byte[] request = BuildRequest(slaveAddress, FunctionCode.WriteMultipleRegisters, startAddress, (ushort)numberOfPoints, requestData);

            // Send the request
            SendRequest(request);
        }

        /// <summary>
        /// Builds the Modbus request message.
        /// </summary>
        /// <param name="slaveAddress">The slave address of the Modbus device.</param>
        /// <param name="functionCode">The function code of the request.</param>
        /// <param name="address">The starting address for read/write operations.</param>
        /// <param name="numberOfPoints">The number of points for read/write operations.</param>
        /// <param name="requestData">The optional data of the request.</param>
        /// <returns>The Modbus request message.</returns>
        private byte[] BuildRequest(byte slaveAddress, FunctionCode functionCode, ushort address, ushort numberOfPoints, byte[] requestData = null)
        {
            // A null requestData gives a bare six-byte frame with nothing appended.
            int dataSize = requestData != null ? requestData.Length : 0;
            // Six fixed bytes: slave (1), function (1), address (2), count (2), followed by any
            // data.
            byte[] request = new byte[6 + dataSize];

            request[0] = slaveAddress;
            request[1] = (byte)functionCode;
            // Modbus sends both high byte first.
            request[2] = (byte)(address >> 8);
            request[3] = (byte)address;
            request[4] = (byte)(numberOfPoints >> 8);
            request[5] = (byte)numberOfPoints;

            if (dataSize > 0)
            {
                Buffer.BlockCopy(requestData, 0, request, 6, dataSize);
            }

            return request;
        }

        /// <summary>
        /// Sends the Modbus request and receives the response.
        /// </summary>
        /// <param name="request">The Modbus request message.</param>
        /// <returns>The Modbus response message.</returns>
        private byte[] SendRequest(byte[] request)
        {
            // A response longer than 1024 bytes is cut to that.
            byte[] responseBuffer = new byte[1024];
            int responseSize = 0;
            int start = 0, need = 3;

            switch (connectionType.ToUpper())
            {
                case "SERIALPORT":
                    // An RTU frame ends with the CRC of the request, low byte first.
                    serialPort.Write(request, 0, request.Length);
                    serialPort.Write(VSpModbus.CalcCRC(request, 0, request.Length), 0, 2);
                    // SerialPort.Read returns as soon as some bytes are available, so it reads on
                    // until the whole frame is here: a read reply is 5 bytes plus its byte count,
                    // an error reply 5 bytes, a write reply 8. The CRC is left off the response.
                    while (responseSize < need)
                    {
                        responseSize += serialPort.Read(responseBuffer, responseSize, responseBuffer.Length - responseSize);
                        if (responseSize >= 3)
                            need = (responseBuffer[1] & 0x80) != 0 ? 5 : responseBuffer[1] <= 4 ? 5 + responseBuffer[2] : 8;
                    }
                    responseSize -= 2;
                    break;
                case "TCP":
                    NetworkStream stream = tcpClient.GetStream();
                    // The MBAP header goes first: transaction 0, protocol 0, then the length of the
                    // frame that follows, whose first byte is the unit id.
                    byte[] header = { 0, 0, 0, 0, (byte)(request.Length >> 8), (byte)request.Length };
                    stream.Write(header, 0, header.Length);
                    stream.Write(request, 0, request.Length);
                    // The reply's header gives its length; it is read until that much is here and
                    // left off the response. A read of 0 means the peer has closed the connection.
                    need = start = 6;
                    int n;
                    while (responseSize < need && (n = stream.Read(responseBuffer, responseSize, responseBuffer.Length - responseSize)) > 0)
                    {
                        responseSize += n;
                        if (responseSize >= 6)
                            need = 6 + (responseBuffer[4] << 8 | responseBuffer[5]);
                    }
                    break;
                default:
                    throw new ArgumentException("Invalid connection type specified.");
            }

            // Trimmed to the bytes actually received. Callers index into it directly, so a short
            // or empty reply throws in the caller.
            byte[] response = new byte[Math.Max(responseSize - start, 0)];
            Buffer.BlockCopy(responseBuffer, start, response, 0, response.Length);

            return response;
        }
    }
}
