/*
 * Formats numbers in place into an existing StringBuilder, overwriting a fixed range of characters
 * instead of building new strings. Every writer fills from its rightmost slot leftwards, taking
 * the lowest digit first with value % 10 and value / 10, and pads the rest of the range with a
 * blank character. The builder must already be long enough to hold the range, and digits that do
 * not fit on the left are dropped. The two KMG writers instead end at lastIndex and overwrite
 * everything from there down to index 0.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class StringBuilderUtility
{
    /// <summary>
    /// numChars maps a digit value 0 to 9 to its character; pow10 holds 10^n for n from 0 to 9, the
    /// largest powers of ten that fit in a uint.
    /// </summary>
    static char[] numChars = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
    static uint[] pow10 = new uint[] { 1, 10, 100, 1000, 10000, 100000, 1000000, 10000000, 100000000, 1000000000 };

    /// <summary>
    /// Writes value right-aligned in str[index .. index+length-1]; zerodigits is the fewest digits
    /// shown, so zeros are written until it is met. With length 5, value 42 gives '   42',
    /// zerodigits 3 gives '  042', and value 0 with the defaults gives '    0'.
    /// </summary>
    public static void WriteUInt(StringBuilder str, int index, int length, uint value, int zerodigits = 1, char blank = ' ')
    {
        int digitCount = 0;
        for (int i = index + length - 1; i >= index; --i)
        {
            uint charIndex = value % 10;
            if (value > 0 || digitCount < zerodigits)
            {
                str[i] = numChars[charIndex];
            }
            else
            {
                str[i] = blank;
            }
            value /= 10;
            ++digitCount;
        }
    }

    public static void WriteSignedInt(StringBuilder str, int index, int length, int value, int zerodigits = 1, char blank = ' ')
    {
        int digitCount = 0;
        bool isPositive = value > 0;
        bool isNegative = value < 0;
        if (value < 0)
        {
            value = -value;
        }
        int lastDigitIndex = index + length - 1;
        for (int i = index + length - 1; i >= index; --i)
        {
            int charIndex = value % 10;
            if (value > 0 || digitCount < zerodigits)
            {
                str[i] = numChars[charIndex];
                lastDigitIndex = i;
            }
            else
            {
                str[i] = blank;
            }
            value /= 10;
            ++digitCount;
        }
        // The sign goes into the slot just left of the leftmost digit, and only when that slot is
        // inside the range; zero gets no sign. With length 5, -42 gives '  -42' and 42 gives '
        // +42'.
        if (lastDigitIndex > index)
        {
            if (isPositive)
            {
                str[lastDigitIndex - 1] = '+';
            }
            else if (isNegative)
            {
                str[lastDigitIndex - 1] = '-';
            }
        }
    }

    public static void WriteCommaULong(StringBuilder str, int index, int length, ulong value, int zerodigits = 1, char blank = ' ')
    {
        int digitCount = 0;
        int commaCount = 0;
        for (int i = index + length - 1; i >= index; --i)
        {
            ulong charIndex = value % 10;
            if (value > 0 || digitCount < zerodigits)
            {
                str[i] = numChars[charIndex];
            }
            else
            {
                str[i] = blank;
            }
            value /= 10;
            ++digitCount;
            // A comma follows each third digit only while higher digits remain, and it takes a
            // slot of its own through --i, so length 9 and 1234567 give '1,234,567'.
            if (value > 0)
            {
                ++commaCount;

                if (commaCount == 3)
                {
                    --i;
                    str[i] = ',';
                    commaCount = 0;
                }
            }
        }
    }

    public static void WritePositiveFloat(StringBuilder str, int index, int length, float valuef, int deccnt = 2, char blank = ' ')
    {
        if (valuef < 0f)
        {
            valuef = 0f;
        }
        if (deccnt > 9)
        {
            deccnt = 9;
        }
        // The value is scaled to a whole count of 10^-deccnt units, so 3.14159 with deccnt 2
        // becomes 314. System.Math.Round rounds halfway cases to even.
        ulong value = (ulong)System.Math.Round(valuef * pow10[deccnt]);
        // 0不显示小数点
        if (deccnt == 0)
        {
            int digitCount = 0;
            for (int i = index + length - 1; i >= index; --i)
            {
                ulong charIndex = value % 10;
                if (value > 0 || digitCount == 0)
                {
                    str[i] = numChars[charIndex];
                }
                else
                {
                    str[i] = blank;
                }
                value /= 10;
                ++digitCount;
            }
        }
        // 显示小数点
        else
        {
            // The counter climbs from -deccnt by one per digit. While it is at most 0, the digit
            // is written even when it is zero, so every decimal and one integer digit always
            // appear; when it reaches 0 the dot is placed. With length 6, 0.05 gives '  0.05' and
            // 3.14159 gives '  3.14'.
            int afterDotDigitCount = -deccnt;
            for (int i = index + length - 1; i >= index; --i)
            {
                ulong charIndex = value % 10;
                if (value > 0 || afterDotDigitCount <= 0)
                {
                    str[i] = numChars[charIndex];
                }
                else
                {
                    str[i] = blank;
                }
                value /= 10;
                ++afterDotDigitCount;
                if (afterDotDigitCount == 0)
                {
                    --i;
                    str[i] = '.';
                }
            }
        }
    }

    // 这里的K M G等是1000进制的
    public static void WriteKMG1000(StringBuilder str, int lastIndex, long valuel, bool blank = false)
    {
        int sign = 0;
        if (valuel > 0)
        {
            sign = 1;
        }
        else if (valuel < 0)
        {
            sign = -1;
            valuel = -valuel;
        }
        int index = lastIndex;
        // Below 1000 the digits are written plainly; with blank set, a space takes the slot at
        // lastIndex first.
        if (valuel < 1000)
        {
            if (blank)
            {
                str[index--] = ' ';
            }
            for (; valuel > 0; valuel /= 10)
            {
                int charIndex = (int)(valuel % 10);
                str[index--] = numChars[charIndex];
                if (index < 0)
                {
                    return;
                }
            }
        }
        else
        {
            char kmgChar = ' ';
            long kmgPow = 1;
            if (valuel < 1000000)
            {
                kmgChar = 'k';
                kmgPow = 1000;
            }
            else if (valuel < 1000000000)
            {
                kmgChar = 'M';
                kmgPow = 1000000;
            }
            else if (valuel < 1000000000000)
            {
                kmgChar = 'G';
                kmgPow = 1000000000;
            }
            else if (valuel < 1000000000000000)
            {
                kmgChar = 'T';
                kmgPow = 1000000000000;
            }
            else if (valuel < 1000000000000000000)
            {
                kmgChar = 'P';
                kmgPow = 1000000000000000;
            }
            else
            {
                kmgChar = 'E';
                kmgPow = 1000000000000000000;
            }
            str[index--] = kmgChar;
            if (blank)
            {
                str[index--] = ' ';
            }
            // The value is cut, not rounded, to its three leading digits, and intPow tracks the
            // power of ten removed; the dot goes where intPow equals kmgPow. 12345 becomes 123
            // with intPow 100 and is written as '12.3k', while 1500 gives '1.50k'. 999999 gives
            // '999k', because intPow passes kmgPow without ever equalling it.
            long intPow = 1;
            while (valuel >= 1000)
            {
                valuel /= 10;
                intPow *= 10;
            }
            while (valuel > 0)
            {
                int charIndex = (int)(valuel % 10);
                str[index--] = numChars[charIndex];
                if (index < 0)
                {
                    return;
                }
                valuel /= 10;
                intPow *= 10;
                if (intPow == kmgPow)
                {
                    str[index--] = '.';
                    if (index < 0)
                    {
                        return;
                    }
                }
            }
        }
        // Zero writes just '0', and a negative value gets '-' before its digits. Every slot to the
        // left of that, down to index 0, is then filled with spaces.
        if (sign == 0)
        {
            str[index--] = '0';
        }
        else if (sign < 0)
        {
            str[index--] = '-';
        }
        while (index >= 0)
        {
            str[index--] = ' ';
        }
    }

    // 这里的K M G等是1000进制的
    public static void WriteKMG(StringBuilder str, int lastIndex, long valuel, bool blank = false)
    {
        // This works like WriteKMG1000, except that plain digits are kept up to 9999, so 4321
        // stays '4321' and 10000 becomes '10.0k'.
        int sign = 0;
        if (valuel > 0)
        {
            sign = 1;
        }
        else if (valuel < 0)
        {
            sign = -1;
            valuel = -valuel;
        }
        int index = lastIndex;
        if (valuel < 10000)
        {
            if (blank)
            {
                str[index--] = ' ';
            }
            for (; valuel > 0; valuel /= 10)
            {
                int charIndex = (int)(valuel % 10);
                str[index--] = numChars[charIndex];
                if (index < 0)
                {
                    return;
                }
            }
        }
        else
        {
            char kmgChar = ' ';
            long kmgPow = 1;
            if (valuel < 1000000)
            {
                kmgChar = 'k';
                kmgPow = 1000;
            }
            else if (valuel < 1000000000)
            {
                kmgChar = 'M';
                kmgPow = 1000000;
            }
            else if (valuel < 1000000000000)
            {
                kmgChar = 'G';
                kmgPow = 1000000000;
            }
            else if (valuel < 1000000000000000)
            {
                kmgChar = 'T';
                kmgPow = 1000000000000;
            }
            else if (valuel < 1000000000000000000)
            {
                kmgChar = 'P';
                kmgPow = 1000000000000000;
            }
            else
            {
                kmgChar = 'E';
                kmgPow = 1000000000000000000;
            }
            str[index--] = kmgChar;
            if (blank)
            {
                str[index--] = ' ';
            }
            long intPow = 1;
            while (valuel >= 1000)
            {
                valuel /= 10;
                intPow *= 10;
            }
            while (valuel > 0)
            {
                int charIndex = (int)(valuel % 10);
                str[index--] = numChars[charIndex];
                if (index < 0)
                {
                    return;
                }
                valuel /= 10;
                intPow *= 10;
                if (intPow == kmgPow)
                {
                    str[index--] = '.';
                    if (index < 0)
                    {
                        return;
                    }
                }
            }
        }
        if (sign == 0)
        {
            str[index--] = '0';
        }
        else if (sign < 0)
        {
            str[index--] = '-';
        }
        while (index >= 0)
        {
            str[index--] = ' ';
        }
    }
}
