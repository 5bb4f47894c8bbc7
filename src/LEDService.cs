/*
 * Sets and reads a device's LED colours through the DAO's queue. Single RGB requests store the
 * colour taken from the reply in device.RGB, while addressable colours are streamed in chunked
 * packets without reading replies.
 */
using System;
using QuavaVex.Services.DAO;
using QuavaVex.Services.Analog.Enums;
using System.Drawing;
using QuavaVex.MelteNo.Devices;
using QuavaVex.Utils;

public class LEDService
{
    private readonly SafeFileHandleDAO DAO;
    private RenroTorDevice device;

    public LEDService(SafeFileHandleDAO DAO, RenroTorDevice device)
	{
		this.DAO = DAO;
		this.device = device;
	}

	public void SetRGB(Color color)
	{
		Action action = delegate
		{
			byte[] buffer = DAO.SendDataWithReturn(LEDUtilPIC.CreateSetRGBDataPackage(color));
			// The reply holds the colour the device took: where it differs from the requested one,
			// device.RGB takes the reply's.
			if (!color.Equals(Color.FromArgb(buffer[2], buffer[3], buffer[4])))
				color = Color.FromArgb(buffer[2], buffer[3], buffer[4]);
			device.RGB = color;
		};
		DAO.queue.Enqueue(action);
	}

	public void GetRGB()
	{
		Action action = delegate
		{
			byte[] buffer = DAO.SendDataWithReturn(LEDUtilPIC.CreateGetRGBBrightnessDataPackage());
			// Bytes 2 to 4 of the reply are taken as red, green and blue.
			Color color = Color.FromArgb(buffer[2], buffer[3], buffer[4]);
			device.RGB = color;
		};
		DAO.queue.Enqueue(action);
	}

	public void SetArgbColorsSequential(Color[] colors, ushort startIndex)
	{
		DAO.queue.Enqueue(delegate
		{
			int count = colors.Length;
			int sent = 0;
			byte[] packet = new byte[64];
			packet[0] = (byte)DeviceCollection.General;
			packet[1] = 20;
			while (sent < count)
			{
				int remaining = count - sent;
				// Each packet carries at most 19 colours of 3 bytes each, starting at offset 5 and
				// ending by byte 61 of the 64. For example, 45 colours from index 100 go as 19, 19
				// and 7, starting at 100, 119 and 138.
				int chunkSize = ((remaining >= 19) ? 19 : remaining);
				packet[2] = (byte)chunkSize;
				// The first LED index of the chunk is written high byte first into bytes 3 and 4.
				packet[3] = (byte)(startIndex + sent >> 8);
				packet[4] = (byte)((startIndex + sent) & 0xFF);
				for (int i = 0; i < chunkSize; i++)
				{
					packet[5 + i * 3] = colors[i + sent].R;
					packet[6 + i * 3] = colors[i + sent].G;
					packet[7 + i * 3] = colors[i + sent].B;
				}
				if (!DAO.SendDataNoRead(packet))
				{
					ErrorInformer.AddMessageWithTrace("LED colors were not set successfully - breaking..", Environment.StackTrace);
					// A failed send stops the loop, so later chunks are never sent.
					break;
				}
				sent += chunkSize;
			}
		});
	}
}
