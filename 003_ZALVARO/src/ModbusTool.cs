using System;
using System.Net.Sockets;
using System.IO.Ports;

namespace ZALVARO
{
    /// <summary>
    /// Modbus communication tool class that encapsulates read and write register and coil operations.
    /// enable both serialport and tcp cs can use this moudle.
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
        /// enable both serialport and tcp cs can use this moudle.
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
            // Build the write single coil request
            byte[] requestData = new byte[5];
            byte[] valueBytes = new byte[2];

            Buffer.BlockCopy(BitConverter.GetBytes(coilAddress), 0, requestData, 0, 2);
            valueBytes[0] = Convert.ToByte(value);
            requestData[2] = valueBytes[0];
            Buffer.BlockCopy(BitConverter.GetBytes((ushort)0), 0, requestData, 3, 2); // Reserved bytes for future use

            byte[] request = BuildRequest(slaveAddress, FunctionCode.WriteSingleCoil, coilAddress, 1, requestData);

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

            // Build the write multiple coils request
            byte[] requestData = new byte[6 + numberOfBytes];
            byte[] valueBytes = new byte[numberOfBytes];

            // BitConverter writes in the machine's byte order, so the layout of these fields
            // follows the host.
            Buffer.BlockCopy(BitConverter.GetBytes(startAddress), 0, requestData, 0, 2);
            Buffer.BlockCopy(BitConverter.GetBytes(numberOfPoints), 0, requestData, 2, 2);
            // Cast to a byte, so the count only fits up to 255 bytes, which is 2040 coils.
            requestData[4] = (byte)numberOfBytes;

            for (int i = 0; i < numberOfPoints; i++)
            {
                if (values[i])
                {
                    // Sets bit i % 8 of byte i / 8, the same lowest-bit-first packing that
                    // ReadCoilStatuses unpacks.
                    valueBytes[i / 8] |= (byte)(1 << (i % 8));
                }
            }

            // The packed bits start right after the five header bytes: address (2), count (2),
            // byte count (1).
            Buffer.BlockCopy(valueBytes, 0, requestData, 5, numberOfBytes);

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
            ushort value = BitConverter.ToUInt16(response, 3);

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
            // Build the write single register request
            byte[] requestData = new byte[4];
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, requestData, 0, 2);
            Buffer.BlockCopy(BitConverter.GetBytes((ushort)0), 0, requestData, 2, 2); // Reserved bytes for future use

            byte[] request = BuildRequest(slaveAddress, FunctionCode.WriteSingleRegister, registerAddress, 1, requestData);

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
                // Two bytes per requested register must have arrived, or ToUInt16 throws.
                values[i] = BitConverter.ToUInt16(response, 3 + i * 2);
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
            // Two bytes per register. The byte count is stored in one byte at offset 4, so more
            // than 127 registers do not fit.
            int numberOfBytes = numberOfPoints * 2;

            // Build the write multiple registers request
            byte[] requestData = new byte[5 + numberOfBytes];
            Buffer.BlockCopy(BitConverter.GetBytes(startAddress), 0, requestData, 0, 2);
            Buffer.BlockCopy(BitConverter.GetBytes(numberOfPoints), 0, requestData, 2, 2);
            requestData[4] = (byte)numberOfBytes;

            for (int i = 0; i < numberOfPoints; i++)
            {
                Buffer.BlockCopy(BitConverter.GetBytes(values[i]), 0, requestData, 5 + i * 2, 2);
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
            // Written in the host's byte order by BitConverter, as everywhere else in this class.
            Buffer.BlockCopy(BitConverter.GetBytes(address), 0, request, 2, 2);
            Buffer.BlockCopy(BitConverter.GetBytes(numberOfPoints), 0, request, 4, 2);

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
            // One read of up to 1024 bytes. A response longer than that, or one split across
            // several arrivals, is cut to what the single Read returns.
            byte[] responseBuffer = new byte[1024];
            int responseSize = 0;

            switch (connectionType.ToUpper())
            {
                case "SERIALPORT":
                    serialPort.Write(request, 0, request.Length);
                    // SerialPort.Read returns as soon as some bytes are available, not when a
                    // whole frame has arrived.
                    responseSize = serialPort.Read(responseBuffer, 0, responseBuffer.Length);
                    break;
                case "TCP":
                    NetworkStream stream = tcpClient.GetStream();
                    stream.Write(request, 0, request.Length);
                    // Returns 0 when the peer has closed the connection, which leads to an empty
                    // response.
                    responseSize = stream.Read(responseBuffer, 0, responseBuffer.Length);
                    break;
                default:
                    throw new ArgumentException("Invalid connection type specified.");
            }

            // Trimmed to the bytes actually received. Callers index into it directly, so a short
            // or empty reply throws in the caller.
            byte[] response = new byte[responseSize];
            Buffer.BlockCopy(responseBuffer, 0, response, 0, responseSize);

            return response;
        }
    }
}
