/*
 * Single-digit conversions between integers and characters for the device's text protocol, plus
 * the four-digit page index. Example: 7 becomes '7', and page 7 becomes "0007".
 */
using System;

namespace IXSALIA.Journal.TFD500.Communication.Utils
{

    public class CharUtils
    {

        public static char ConvertIntToChar(int i)
        {
            if (i < 0 || i > 9)
            {
                throw new ArgumentException("digit must be between 0 - 9");
            }
            return i.ToString().ToCharArray()[0];
        }


        public static int ConvertCharToInt(char c)
        {
            // A non-digit character makes int.Parse throw FormatException.
            return int.Parse(c.ToString());
        }


        public static char[] ConvertIntToFlashPageIndexChars(int i)
        {
            TFD500FlashPage.CheckFlashPageIndex(i);
            return i.ToString("0000").ToCharArray();
        }

    }

}
