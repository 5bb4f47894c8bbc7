using System;
using QuavaVex.Services.DAO;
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
			// Reply bytes 2, 3 and 4 are read as red, green and blue.
			Color rGB = Color.FromArgb(buffer[2], buffer[3], buffer[4]);
			device.RGB = rGB;
		};
		DAO.queue.Enqueue(action);
	}

	/// <summary>
	/// Sends colours in chunks of at most 19, since 5 header bytes plus 19 times 3 colour bytes is
	/// 62 and fits the 64-byte packet.
	/// </summary>
	public void SetArgbColorsSequential(Color[] colors, ushort startIndex)
	{
		DAO.queue.Enqueue(delegate
		{
			int num = colors.Length;
			int num2 = 0;
			byte[] array = new byte[64];
			array[0] = 2;
			array[1] = 20;
			while (num2 < num)
			{
				int num3 = num - num2;
				int num4 = ((num3 >= 19) ? 19 : num3);
				array[2] = (byte)((uint)num4 & 0xFFu);
				// Start index is split big-endian into bytes 3 and 4; for example 300 becomes 0x01
				// and 0x2C.
				array[3] = (byte)(startIndex + num2 >> 8);
				array[4] = (byte)((uint)(startIndex + num2) & 0xFFu);
				for (int i = 0; i < num4; i++)
				{
					array[5 + i * 3] = colors[i + num2].R;
					array[6 + i * 3] = colors[i + num2].G;
					array[7 + i * 3] = colors[i + num2].B;
				}
				// A failed chunk stops the loop, so the remaining LEDs keep their previous
				// colours.
				if (!DAO.SendDataNoRead(array))
				{
					ErrorInformer.AddMessageWithTrace("LED colors were not set successfully - breaking..", Environment.StackTrace);
					break;
				}
				num2 += num4;
			}
		});
	}
}
