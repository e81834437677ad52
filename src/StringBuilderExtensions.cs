/*
 * Adds character-by-character IndexOf and SubString to StringBuilder, so text can be searched and
 * sliced without converting the builder to a string.
 */
using System;
using System.Text;

namespace PELTAVIK.COM.ArsenalDB
{
	public static class StringBuilderExtensions
	{
		/// <summary>
		/// 對stringbuilder作indexof
		/// </summary>
		/// <param name="sb"></param>
		/// <param name="str"></param>
		/// <returns></returns>
		public static int IndexOf(this StringBuilder sb, string str)
		{
			if (sb == null)
			{
				throw new ArgumentNullException("sb");
			}

			if (str == null)
			{
				str = string.Empty;
			}

			// Null or empty str matches at i = 0; otherwise "abcab" searching "ca" stops at i = 2.
			for (int i = 0; i <= sb.Length; i++)
			{
				int j = 0;
				while (j < str.Length && i + j < sb.Length && sb[i + j] == str[j])
				{
					j++;
				}

				if (j == str.Length)
				{
					// found the target match
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// 依index找substring
		/// </summary>
		/// <param name="input"></param>
		/// <param name="index"></param>
		/// <param name="length"></param>
		/// <returns></returns>
		public static StringBuilder SubString(this StringBuilder input, int index, int length = -1)
		{
			StringBuilder resultStr = new StringBuilder();
			// Negative length means to the end: "hello" at index 1 gets length 4, giving "ello".
			if (length < 0) length = input.Length - index;

			// Any range past the last character throws, rather than being cut short.
			if (index + length - 1 >= input.Length || index < 0)
			{
				throw new ArgumentOutOfRangeException("index");
			}


			int end = index + length;
			for (int i = index; i < end; i++)
			{
				resultStr.Append(input[i]);
			}
			return resultStr;
		}
	}
}
