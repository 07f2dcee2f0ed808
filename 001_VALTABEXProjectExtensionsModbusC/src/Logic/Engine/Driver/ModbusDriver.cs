/*
 * Groups verify, read and write calls with a scan that takes an IP address range and port; none of
 * them holds state or returns a value.
 */
using System.Net;

namespace VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine.Driver
{
    public class ModbusDriver
    {
        public void VerifyDevice()
        {

        }

        public void ReadFromDevice()
        {
            
        }

        public void WriteToDevice()
        {
            
        }

        public void ScanForDevices(IPAddress rangeStart, IPAddress rangeEnd, int port)
        {

        }
    }
}
