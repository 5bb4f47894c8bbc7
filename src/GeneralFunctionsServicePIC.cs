/*
 * Sends general commands to a pedal by wrapping each request in a delegate on the DAO's queue, so
 * the work runs when that queue is drained, not inside the calling method. Packets come from
 * GeneralFunctionsUtilPIC. The save and factory-default commands send without reading a reply. The
 * serial and firmware reads check the reply header before handing the data to the pedal object.
 */
using QuavaVex.Services.DAO;
using QuavaVex.Services.Analog.Enums;
using QuavaVex.MelteNo.Devices.Pedals;
using QuavaVex.Utils;
using System;
using System.Text;


public class GeneralFunctionsServicePIC : IGeneralFunctionsServicePIC
{
    private readonly SafeFileHandleDAO DAO;
    private readonly RenroTorPedal pedal;

    public GeneralFunctionsServicePIC(SafeFileHandleDAO DAO, RenroTorPedal pedal)
	{
		this.DAO = DAO;		
		this.pedal = pedal;
	}

	public void SaveAnalogSettings()
	{
		Action action = delegate
		{
			byte[] sendPackage = GeneralFunctionsUtilPIC.SaveAnalogSettingsDataPackage();
            DAO.SendDataNoRead(sendPackage);
		};
		DAO.queue.Enqueue(action);
	}

	public void SaveAllSettings()
	{
		Action action = delegate
		{
			byte[] sendPackage = GeneralFunctionsUtilPIC.SaveAllSettingsDataPackage();
            DAO.SendDataNoRead(sendPackage);
		};
		DAO.queue.Enqueue(action);
	}

	public void SetFactoryDefaults(byte deviceDefaultType, bool rebootDevice = false)
	{
		Action action = delegate
		{
			byte[] packet = GeneralFunctionsUtilPIC.SetFactoryDefaults(deviceDefaultType);
			if (rebootDevice)
			{
				// Asking for a reboot overwrites bytes 3 and 4 of the factory-defaults packet
				// after it is built for the given default type.
				packet[3] = 1;
				packet[4] = byte.MaxValue;
			}
            DAO.SendDataNoRead(packet);
		};
		DAO.queue.Enqueue(action);
	}

	public void SetProductSerial(string serial)
	{
		DAO.queue.Enqueue(delegate
		{
			byte[] bytes = Encoding.ASCII.GetBytes(serial);
			// The serial must encode to exactly 10 ASCII bytes, the same span GetProductSerial
			// reads back. Any other length is reported and nothing is sent.
			if (bytes.Length != 10)
			{
				ErrorInformer.AddMessageWithTrace(string.Format("Incorrect serial number lenght: {0} - should be 10", bytes.Length), Environment.StackTrace);
				return;
			}
			else if (DAO.SendDataWithReturn(GeneralFunctionsUtilPIC.SetProductSerial(bytes))[0] != (byte)DeviceCollection.General)
			{
				ErrorInformer.AddMessageWithTrace("Error while sending serial number", Environment.StackTrace);
				return;
			}
			// Reached only when the reply's first byte is 2, so the local serial stays the
			// device's after a reported send error.
			pedal.SetSerialNumber(serial);
			});
	}

	public void GetProductSerial()
	{
		DAO.queue.Enqueue(delegate
		{
			// The read goes through the pedal's analog service DAO rather than this class's DAO,
			// though it is queued on the latter.
			byte[] reply = pedal.analogService.DAO.SendDataWithReturn(GeneralFunctionsUtilPIC.GetProductSerial());
			if (reply[0] == (byte)DeviceCollection.General)
			{
				string serial = Encoding.ASCII.GetString(reply[2..12]);
				pedal.SetSerialNumber(serial);
			}
		});
	}

	public void GetFirmwareVersionWithAction()
	{
        DAO.queue.Enqueue(delegate
		{
			byte[] request = new byte[64];
			request[0] = (byte)DeviceCollection.General;
			request[1] = 2;
			byte[] reply = DAO.SendDataWithReturn(request, 5);
			// The firmware buffer is parsed only when the reply echoes the request's first two
			// bytes.
			if (reply[0] == (byte)DeviceCollection.General && reply[1] == 2)
			{
				pedal.ParseFirmwareVersionBuffer(reply);
			}
		});
	}
}
