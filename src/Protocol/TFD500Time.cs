/*
 * Converts between DateTime and the device's 17-character time text: two-digit day, '.', month,
 * '.', year within the century, space, hour, space, minute, space, second. Example: hour 14,
 * minute 7 and second 9 end the text as "14 07 09". Both directions work one digit at a time
 * through CharUtils.
 */
using System;
using IXSALIA.Journal.TFD500.Communication.Utils;

namespace IXSALIA.Journal.TFD500.Communication.Protocol
{

    public class TFD500Time
    {

        public const int CharLength = 17;


        public readonly DateTime Time;


        public TFD500Time(DateTime time)
        {
            this.Time = time;
        }


        public TFD500Time(char[] chars)
        {
            this.Time = ConvertCharsToDateTime(chars);
        }


        public char[] GetAsChars()
        {
            var rawParameters = new char[CharLength];

            rawParameters[0] = CharUtils.ConvertIntToChar(this.Time.Day / 10);
            rawParameters[1] = CharUtils.ConvertIntToChar(this.Time.Day % 10);
            rawParameters[2] = '.';
            rawParameters[3] = CharUtils.ConvertIntToChar(this.Time.Month / 10);
            rawParameters[4] = CharUtils.ConvertIntToChar(this.Time.Month % 10);
            rawParameters[5] = '.';
            // Only years 2000 to 2099 fit: for year 1999 the ones digit is -1, for 2100 the tens
            // digit is 10, and ConvertIntToChar throws ArgumentException for both.
            rawParameters[6] = CharUtils.ConvertIntToChar((this.Time.Year - 2000) / 10);
            rawParameters[7] = CharUtils.ConvertIntToChar((this.Time.Year - 2000) % 10);
            rawParameters[8] = ' ';
            rawParameters[9] = CharUtils.ConvertIntToChar(this.Time.Hour / 10);
            rawParameters[10] = CharUtils.ConvertIntToChar(this.Time.Hour % 10);
            rawParameters[11] = ' ';
            rawParameters[12] = CharUtils.ConvertIntToChar(this.Time.Minute / 10);
            rawParameters[13] = CharUtils.ConvertIntToChar(this.Time.Minute % 10);
            rawParameters[14] = ' ';
            rawParameters[15] = CharUtils.ConvertIntToChar(this.Time.Second / 10);
            rawParameters[16] = CharUtils.ConvertIntToChar(this.Time.Second % 10);

            return rawParameters;
        }


        private static DateTime ConvertCharsToDateTime(char[] chars)
        {
            if (chars.Length != CharLength)
            {
                throw new InvalidOperationException(string.Format("length of chars of TFD500 must be {0}", CharLength));
            }

            // The separators at positions 2, 5, 8, 11 and 14 are skipped without checking. A
            // non-digit at a digit position makes int.Parse throw FormatException, and an
            // impossible value such as month 13 makes the DateTime constructor throw
            // ArgumentOutOfRangeException.
            int day = CharUtils.ConvertCharToInt(chars[0]) * 10 + CharUtils.ConvertCharToInt(chars[1]);
            int month = CharUtils.ConvertCharToInt(chars[3]) * 10 + CharUtils.ConvertCharToInt(chars[4]);
            int year = CharUtils.ConvertCharToInt(chars[6]) * 10 + CharUtils.ConvertCharToInt(chars[7]) + 2000;

            int hour = CharUtils.ConvertCharToInt(chars[9]) * 10 + CharUtils.ConvertCharToInt(chars[10]);
            int minute = CharUtils.ConvertCharToInt(chars[12]) * 10 + CharUtils.ConvertCharToInt(chars[13]);
            int second = CharUtils.ConvertCharToInt(chars[15]) * 10 + CharUtils.ConvertCharToInt(chars[16]);

            return new DateTime(year, month, day, hour, minute, second);
        }

    }

}
