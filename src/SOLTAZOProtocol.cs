using System;

namespace OT
{
	/// <summary>
	/// Описывает прототипы функции работы с протоколом SOLTAZO
	/// </summary>
	public static class SOLTAZOProtocol
	{
		#region GetPar helper functions
		/// <summary>
		/// Get raw command parameter from byte array
		/// </summary>
		/// <param name="arr">Input byte array</param>
		/// <param name="pos">Position to start search for command</param>
		/// <returns>First Command parameter</returns>
		public static byte[] GetPar(byte[] arr, ref int pos)
		{
			int         len, posn, endp;

			int length = arr.Length;
			if (pos >= length)
				return null;
			// Any byte at or below '\r' ends the command line, so no field starts there and pos is
			// not moved.
			if (arr[pos] <= '\r')
				return null;
			byte[] cmd = null;
			// Byte 31 marks a binary field: two length bytes follow, then that many raw bytes,
			// which may hold spaces, quotes or line ends.
			if (arr[pos] == 31)
			{
				++pos;
				if (pos < length-2)
				{
					// Length prefix is two bytes read in machine byte order, usually
					// little-endian; the ushort cast keeps values 32768..65535 positive instead of
					// negative.
					len  = (ushort)BitConverter.ToInt16(arr, pos);
					pos += 2;
					// A length running past the array is clipped to the bytes left, so a truncated
					// field returns what remains instead of throwing.
					if (len + pos >= length)
						len = length - pos;
					cmd = new byte[len];
					Array.Copy(arr, pos, cmd, 0, len);
					pos += len;
					return cmd;
				}
				return null;
			}
			posn = pos;
			if (arr[pos] == '\"')
			{
				++pos;
				posn = pos;
				if (pos >= length)
					return null;
				while (arr[pos] != '\"')
				{
					if (++pos >= length)
						break;
				}
				// An unclosed quote takes the field to the end of the array.
				endp = pos;
				if (pos < length)
					++pos;
				if (pos < length)
				{
					// Steps over one separator after the field but stops on a line-end byte, so
					// NextCmd still finds it.
					if (arr[pos] > '\r' )
						++pos;
				}
			}
			else
			{
				if (pos >= length)
					return null;
				// A plain field ends at the first byte at or below a space.
				while (' ' < arr[pos])
				{
					if (++pos >= length)
						break;
				}
				endp = pos;
				if (pos < length)
				{
					if (arr[pos] > '\r' )
						++pos;
				}
			}
			len = endp - posn;
			cmd = new byte[len];
			Array.Copy(arr, posn, cmd, 0, len);
			return cmd;
		}

		/// <summary>
		/// Пропускает параметр
		/// </summary>
		/// <param name="arr">Входные данные</param>
		/// <param name="pos">Смещение от начала входных данных</param>
		public static void SkipPar(byte[] arr, ref int pos)
		{
			int         len;

			int length = arr.Length;
			if (pos >= length)
				return;
			if (arr[pos] <= '\r')
				return;
			if (arr[pos] == 31)
			{
				++pos;
				if (pos < length-2)
				{
					len  = (ushort)BitConverter.ToInt16(arr, pos);
					pos += 2;
					if (len + pos >= length)
						len = length - pos;
					pos += len;
					return ;
				}
				return;
			}
			if (arr[pos] == '\"')
			{
				++pos;
				if (pos >= length)
					return;
				while (arr[pos] != '\"')
				{
					if (++pos >= length)
						break;
				}
				if (pos < length)
					++pos;
				if (pos < length)
				{
					if (arr[pos] > '\r')
						++pos;
				}
			}
			else
			{
				if (pos >= length)
					return;
				while (' ' < arr[pos])
				{
					if (++pos >= length)
						break;
				}
				if (pos < length)
				{
					if (arr[pos] > '\r')
						++pos;
				}
			}
		}

		/// <summary>
		/// Получает строковое значение параметра команды
		/// </summary>
		/// <param name="arr">Входные данные</param>
		/// <param name="pos">Смещение от начала входных данных</param>
		/// <returns>Значение параметра</returns>
		public static string GetStrPar(byte[] arr, ref int pos)
		{
			byte[] b = GetPar(arr, ref pos);
			if (b == null)
				return "";
			// Text uses the system's ANSI code page, so the same bytes can decode differently on
			// other machines.
			return System.Text.Encoding.Default.GetString(b);
		}

		/// <summary>
		/// Получает целочисленное значение параметра команды
		/// </summary>
		/// <param name="arr">Входные данные</param>
		/// <param name="pos">Смещение от начала входных данных</param>
		/// <returns>Значение параметра</returns>
		public static int GetIntPar(byte[] arr, ref int pos)
		{
			int v = 0;
			try
			{
				// Empty, non-numeric or out-of-range text gives 0 instead of an exception.
				v = Convert.ToInt32(GetStrPar(arr, ref pos));
			}
			catch{}
			return v;
		}

		/// <summary>
		/// Получает значение параметра команды в виде логического значения
		/// </summary>
		/// <param name="arr">Входные данные</param>
		/// <param name="pos">Смещение от начала входных данных</param>
		/// <returns>Значение параметра</returns>
		public static bool GetBoolPar(byte[] arr, ref int pos)
		{
			return (GetIntPar(arr, ref pos) != 0);
		}

		/// <summary>
		/// Переходит к следующей команде
		/// </summary>
		/// <param name="arr">Входные данные</param>
		/// <param name="pos">Смещение от начала входных данных</param>
		/// <returns>true - если удалось найти следующую команду, иначе - false</returns>
		public static bool NextCmd(byte[] arr, ref int pos)
		{
			int length = arr.Length;
			if (pos >= length)
				return false;
			// Skips the remaining fields, then steps past one line-end byte; with "\r\n" the '\n'
			// is left for the next field read to stop on.
			while(arr[pos] > '\r')
			{
				SkipPar(arr, ref pos);
				if (pos >= length)
					return false;
			}
			++pos;
			return true;
		}
		#endregion
	}
}
