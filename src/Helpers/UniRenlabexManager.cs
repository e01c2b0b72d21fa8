/*
 * Builds and decodes the framed byte format used on the serial link, and parses the text fields of
 * firmware update replies. A frame is 0x1F, 0x01, 0x01, a 16-bit little-endian payload length, the
 * payload, and a Modbus CRC-16 over everything before it, low byte first. ParseTR decodes incoming
 * bytes with a state machine whose state lives in static fields. A frame can therefore arrive
 * across several calls, but every caller shares one decoder.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace TALVALIO.Helpers
{
    class UniRenlabexManager
    {
        #region Variables
        /// <summary>
        /// Decoder state shared by all ParseTR calls: rxByteBuffer holds header plus payload for
        /// the CRC check, while rxBuffer holds only the payload.
        /// </summary>
        private static int rxState = 0;
        private static byte[] rxByteBuffer;
        private static int rxDataSize = 0;

        private static byte[] rxBuffer;
        private static int rxBufferIndex = 0;
        private static int rxDataCrc = 0;
        #endregion

        #region Methods
        /// <summary>
        /// Metoda budująca format ramki do komunikacji z urządzeniami RENLABEX
        /// </summary>
        /// <param name="message">Przesyłana wiadomość</param>
        public static byte[] SetDataInBuffer(string message)
        {
            // "ABC" gives 3 payload bytes and a 10-byte frame: 1F 01 01 03 00 41 42 43, then the
            // CRC low and high bytes.
            byte[] payload = Encoding.UTF8.GetBytes(message);

            byte[] byteBuffer = new byte[payload.Length + 7];

            byteBuffer[0] = 31;
            byteBuffer[1] = 1;
            byteBuffer[2] = 1;
            // The length is stored low byte first in two bytes.
            byteBuffer[3] = (byte)payload.Length;
            byteBuffer[4] = (byte)(payload.Length >> 8);

            for (int i = 0; i < payload.Length; i++)
            {
                byteBuffer[i + 5] = payload[i];
            }
            ushort crc = Calculate_modbus_crc_v2(byteBuffer, payload.Length + 5);

            byteBuffer[payload.Length + 5] = (byte)(crc & 0xFF);
            byteBuffer[payload.Length + 6] = (byte)(crc >> 8);

            return byteBuffer;
        }
        /// <summary>
        /// Metoda używana przy aktualizacji oprogramowania w celu poprawnego sformatowania odpowiedzi
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static UpdateFrameDataContentManager ParseAPP(string data)
        {
            UpdateFrameDataContentManager fd = new UpdateFrameDataContentManager();

            try
            {
                string[] arrData = data.Split('&');

                // Empty pieces, such as the one before a leading &, are skipped, and a later field
                // with the same code overwrites an earlier one.
                foreach (string line in arrData)
                {
                    if (line.Length > 0)
                    {
                        // The code is characters 2-3 and the value starts at index 5. For "9901=0"
                        // the code is 01, and the prefix 99 with value 0 sets the status to "1".
                        switch (line.Substring(2, 2))
                        {
                            case "01":
                                if (line.Substring(0, 2).Equals("99") && line.Substring(5, 1).Equals("0"))
                                {
                                    fd.SetCommandStatus("1");
                                }
                                break;
                            case "04":
                                fd.SetCommandStatus(line.Substring(5, 1));
                                break;
                            case "02":
                                // The address is 8 hex characters and the data 32 characters. A
                                // field too short for its code makes Substring throw, which ends
                                // parsing with the fields set so far.
                                fd.SetAddress(line.Substring(5, 8));
                                break;
                            case "03":
                                fd.SetData(line.Substring(5, 32));
                                break;
                            default:
                                break;
                        }//switch

                    }//if

                }//foreach

                
            }
            catch (Exception)
            {
            }
            return fd;
        }
        /// <summary>
        /// Metoda odbiera dane z portu COM
        /// </summary>
        
        public static String ParseTR(byte[] data)
        {
            
            string strOut = "";

            int index = 0;
            while (index < data.Length)
            {
                switch (rxState)
                {
                    // Bytes are discarded until the 0x1F start byte arrives.
                    case 0:
                        if (data[index] == 0x1F)
                        {
                            rxByteBuffer = new byte[1000];
                            rxByteBuffer[0] = 0x1F;
                            rxState = 1;
                        }
                        index++;
                        break;
                    case 1:
                        if (data[index] == 0x01)
                        {
                            rxByteBuffer[1] = 0x01;
                            rxState = 2;
                            index++;
                        }
                        else
                        {
                            // The unexpected byte is not consumed, so it is examined again as a
                            // possible start byte.
                            rxState = 0;
                        }
                        break;
                    case 2:
                        if (data[index] == 0x01)
                        {
                            rxByteBuffer[2] = 0x01;
                            rxState = 3;
                            index++;
                        }
                        else
                        {
                            rxState = 0;
                        }
                        break;
                    case 3:
                        rxDataSize = data[index];
                        rxByteBuffer[3] = data[index];
                        index++;
                        rxState = 4;
                        break;
                    case 4:
                        rxDataSize = rxDataSize | (data[index] << 8);
                        rxByteBuffer[4] = data[index];
                        index++;
                        rxState = 5;
                        // A zero length skips straight to the CRC. A length over 995 cannot fit
                        // after the 5 header bytes in the 1000-byte buffer, so decoding restarts
                        // the search.
                        if (rxDataSize == 0)
                        {
                            rxState = 6;        // no payload: its CRC follows
                        }
                        else if (rxDataSize > rxByteBuffer.Length - 5)
                        {
                            rxState = 0;        // longer than the buffers hold: not a frame
                        }

                        rxBuffer = new byte[1000];
                        rxBufferIndex = 0;
                        break;
                    case 5:

                        rxBuffer[rxBufferIndex] = data[index];
                        // Each payload byte goes to both buffers: the payload copy is decoded, and
                        // the full copy is checked.
                        rxByteBuffer[rxBufferIndex + 5] = data[index];
                        index++;
                        rxBufferIndex++;
                        if (rxBufferIndex == rxDataSize)
                        {
                            rxState = 6;
                        }
                        break;
                    case 6:
                        rxDataCrc = data[index];
                        index++;
                        rxState = 7;
                        break;
                    case 7:
                        rxDataCrc = rxDataCrc | (data[index] << 8);
                        index++;

                        
                        try
                        {
                            // The CRC covers header and payload. On a mismatch the frame is
                            // dropped silently and decoding restarts at state 0.
                            if (Calculate_modbus_crc_v2(rxByteBuffer, rxDataSize + 5) == rxDataCrc)
                            {
                                strOut = Encoding.UTF8.GetString(rxBuffer, 0, rxDataSize);
                            }

                            rxState = 0;

                        }
                        catch (Exception)
                        {
                            rxState = 0;
                        }

                        break;
                }

            }//while

            // Returns the last valid frame completed in this call, or an empty string; earlier
            // frames completed in the same call are overwritten.
            return strOut;
        }
        /// <summary>
        /// Obliczanie CRC16 MODBUS-a
        /// </summary>
        /// <param name="frameByte"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static UInt16 Calculate_modbus_crc_v2(byte[] frameByte, int size)
        {
            // Standard Modbus CRC-16: start at 0xFFFF, XOR in each byte, then shift right eight
            // times, XORing 0xA001 whenever a 1 bit is shifted out.
            UInt16 crc = 0xFFFF;
            UInt16 i = 0;
            byte j = 0;
            // Covers the first size bytes; a size beyond the array throws, which ParseTR catches.
            while(i < size)
            {
                crc ^= frameByte[i];
                for (j = 0; j < 8; j++)
                {

                    if ((crc & 0x0001) != 0)
                    {
                        crc >>= 1;
                        crc ^= 0xA001;
                    }
                    else
                        crc >>= 1;
                }
                i++;
            }
            return crc;
        }

        #endregion
    }
}
