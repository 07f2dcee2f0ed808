using System;
using System.Reflection;

internal sealed partial class LicenseValidator
{
    public LicenseValidator()
    {
    }

    /// <summary>
    /// Returns true only when every check below passes. The return code is 0 on success, 21 when
    /// expired, and -1 otherwise. Any exception, such as from a null argument, a non-digit
    /// character or an out-of-range date, also gives -1 and false. mode and validtill are written
    /// only on some paths; otherwise the caller's values remain.
    /// </summary>
    internal static bool ValidateLicense(string licenseCode, string licenseKey, string version, ref int returncode, ref DateTime validtill, ref LicenseStatus mode)
    {
        returncode = -1;
        try
        {
            if (licenseKey.Length > 0)
            {
                // The key must split into exactly four dash-separated parts.
                string[] Handshake = licenseKey.Split('-');
                if (Handshake.Length == 4)
                {
                    long lHSN = 0;
                    for (int i = 0; i < licenseCode.Length; i++)
                    {
                        // Char.Parse on a one-character string returns the char itself. The sum
                        // therefore uses character codes, not digit values.
                        lHSN = lHSN + (Char.Parse(licenseCode.Substring(i, 1)) * 2);
                    }
                    do
                    {
                        // The sum is halved at least once, then repeatedly until it is at most
                        // 1000. The result is compared as text with characters 2 to 4 of part one.
                        lHSN = lHSN / 2;
                    } while (lHSN > 1000);
                    lHSN = lHSN - 13;

                    int q;
                    int x;
                    string sIMEIx;
                    int f = version.Length;
                    x = 0;
                    sIMEIx = string.Empty;
                    for (var j = 0; j < version.Length; j++)
                    {
                        // Zero digits of the version are skipped. A non-digit character makes
                        // Convert.ToInt16 throw, which ends in -1.
                        if (version.Substring(j, 1) != "0")
                        {
                            x = Convert.ToInt16(version.Substring(j, 1)) * 7;
                            if (x < 10)
                            {
                                x = x + 13;
                            }
                            sIMEIx = sIMEIx + x.ToString();
                        }
                    }
                    sIMEIx = sIMEIx + f.ToString();
                    // The last two characters of part two are appended only when part two is
                    // longer than 3 characters. The whole of part two must then equal this string.
                    if (Handshake[1].Length > 3)
                    { sIMEIx = sIMEIx + Handshake[1].Substring(Handshake[1].Length - 2, 2); }
                    int iAbmerkMode = 0;
                    // Parts three and four must be numeric, with exactly 6 and 7 characters.
                    if (IsNumeric(Handshake[2]) && IsNumeric(Handshake[3]) && Handshake[3].Length == 7 && Handshake[2].Length == 6)
                    {
                        iAbmerkMode = Convert.ToInt16(Handshake[2].Substring(0, 3));
                        if (iAbmerkMode > 700)
                        {
                            iAbmerkMode = iAbmerkMode - 700;
                        }
                        // This also compares a character code. mode is assigned only when one of
                        // the offsets matches; otherwise it keeps its incoming value.
                        int iModeDigit = Char.Parse(licenseCode.Substring(1, 1));
                        if (iAbmerkMode - 5 == iModeDigit)
                        {
                            mode = LicenseStatus.Coil;
                        }
                        else if (iAbmerkMode - 4 == iModeDigit)
                        {
                            mode = LicenseStatus.DiscreteInput;
                        }
                        else if (iAbmerkMode - 3 == iModeDigit)
                        {
                            mode = LicenseStatus.HoldingRegister;
                        }
                        else if (iAbmerkMode - 9 == iModeDigit)
                        {
                            mode = LicenseStatus.InputRegister;
                        }
                        else if (iAbmerkMode - 8 == iModeDigit)
                        {
                            mode = LicenseStatus.MicrosoftACE;
                        }

                        // An expiry date is read only for modes other than Coil, DiscreteInput,
                        // HoldingRegister and 0. For those four, validtill is left untouched.
                        if (!(mode == LicenseStatus.Coil || mode == LicenseStatus.DiscreteInput || mode == LicenseStatus.HoldingRegister || mode == 0))
                        {
                            Convert.ToInt16(Handshake[2].Substring(3, 3));

                            int iTag = Convert.ToInt16(Handshake[3].Substring(5, 2)) - 11;
                            int iMonat = Convert.ToInt16(Handshake[3].Substring(0, 2)) - 17;
                            int iJahr = Convert.ToInt16(Handshake[3].Substring(2, 3)) + 1344;

                            // The date is built by adding years, months and days to 0001-01-01. A
                            // result beyond the DateTime range throws and gives -1.
                            DateTime dGueltigbis = new DateTime();
                            dGueltigbis = dGueltigbis.AddYears(iJahr - 1);
                            dGueltigbis = dGueltigbis.AddMonths(iMonat - 1);
                            dGueltigbis = dGueltigbis.AddDays(iTag - 1);
                            validtill = dGueltigbis;

                            if (dGueltigbis < DateTime.Now)
                            {
                                returncode = 21;
                                validtill = dGueltigbis;
                                return false;
                            }
                        }

                        x = 0;
                        string sCheckSumme = string.Empty;
                        // Sums every digit of all four parts, except the first two characters of
                        // part one. Those two characters must then equal the sum.
                        for (q = 0; q < Handshake.Length; q++)
                        {
                            if (q == 0)
                            {
                                for (int n = 2; n < Handshake[q].Length; n++)
                                {
                                    x = x + Convert.ToInt16(Handshake[q].Substring(n, 1));
                                }
                            }
                            else
                            {
                                for (int n = 0; n < Handshake[q].Length; n++)
                                {
                                    x = x + Convert.ToInt16(Handshake[q].Substring(n, 1));
                                }
                            }
                        }
                        if (x > 100)
                        {
                            x = x - 50;
                        }
                        // A one-digit sum is padded to two characters. A sum still of 100 or more
                        // after the reduction has three characters and can never match.
                        if (x.ToString().Length == 1)
                        {
                            sCheckSumme = "0" + x.ToString();
                        }
                        else
                        {
                            sCheckSumme = x.ToString();
                        }

                        if (IsNumeric(Handshake[0]) && IsNumeric(Handshake[1]) && IsNumeric(Handshake[2]) && IsNumeric(Handshake[3]) && Handshake[0].Length == 5 && Handshake[2].Length == 6)
                        // Handshake name correct?
                        {
                            if (Handshake[0].Substring(2, 3) == lHSN.ToString() && Handshake[1] == sIMEIx && sCheckSumme == Handshake[0].Substring(0, 2))
                            {
                                returncode = 0;
                                return true;
                            }
                            else
                            {
                                returncode = -1;
                                return false;
                            }
                        }
                        else
                        {
                            returncode = -1;
                            return false;
                        }
                    }
                    else
                    {
                        returncode = -1;
                        return false;
                    }
                }
                else
                {
                    returncode = -1;
                    return false;
                }
            }
            else
            {
                returncode = -1;
                return false;
            }
        }
        catch (Exception)
        {
            returncode = -1;
            return false;
        }
    }
    /// <summary>
    /// Decimal.Parse uses the current culture, so signs and separators pass here. The per-character
    /// Convert.ToInt16 calls later still throw on them. A null value throws inside the try, so the
    /// method returns false.
    /// </summary>
    public static bool IsNumeric(string value)
    {
        try
        {
            Decimal result = Decimal.Parse(value);
            return true;
        }
        catch
        {
            return false;
        }
    }

    internal struct LicenseParts
    {
       internal string partOne;
       internal string partTwo;
       internal string partThree;
       internal string partFour;
       internal LicenseParts(IntPtr iptr)
       {
           this.partOne = string.Empty;
           this.partTwo = string.Empty;
           this.partThree = string.Empty;
           this.partFour = string.Empty;
       }
    }
}

/// <summary>
/// Process-wide state with no locking. Both IsLicenseValid and DescribeLicenseStatus validate again
/// and overwrite resultCode, validTill and licenseResult.
/// </summary>
internal static class LicenseState
{
    private static int resultCode;
    private static DateTime validTill;
    internal static string licenseKey = string.Empty;
    internal static string licenseCode = string.Empty;
    private static LicenseValidator.LicenseStatus licenseResult = 0;

    internal static string GetLicenseKey()
    {
        return licenseKey;
    }
    internal static void SetLicenseKey(string value)
    {
        licenseKey = value;
    }

    internal static string GetLicenseCode()
    {
        return licenseCode;
    }
    internal static void SetLicenseCode(string value)
    {
        licenseCode = value;
    }

    internal static string GetLicenseStatus()
    {
        return DescribeLicenseStatus();
    }

    internal static bool IsLicenseValid()
    {
        return LicenseValidator.ValidateLicense(licenseCode, licenseKey, Assembly.GetExecutingAssembly().GetName().Version.Major.ToString(), ref resultCode, ref validTill, ref licenseResult);
    }

    internal static string DescribeLicenseStatus()
    {
        // Returns before validating, so the stored result fields keep whatever an earlier call
        // left.
        if (string.IsNullOrEmpty(licenseCode) || string.IsNullOrEmpty(licenseKey))
            return "No valid License";

        LicenseValidator.ValidateLicense(licenseCode, licenseKey, Assembly.GetExecutingAssembly().GetName().Version.Major.ToString(), ref resultCode, ref validTill, ref licenseResult);

        switch (resultCode)
        {
            // Licence OK
            case 0:
                string tempRes = "Licence OK.";
                // validTill is static and passed by ref. It therefore keeps any date parsed by an
                // earlier call, not just by this one.
                if (validTill != DateTime.MinValue)
                {
                    tempRes = tempRes + " Valid until " + validTill.ToShortDateString();
                }
                return tempRes;
            // NOT Valid
            case -1:
                return "Error while Validation. Please Request a valid License!";
            // Version Incompatible - New Version installated
            case 12:
                return "Licence Version Incompatible. Please Request new Licence!";
            // Licence expired!
            case 21:
                return "Licence expired since " + validTill.ToShortDateString();
            // Error
            default:
                return "Unexpected return Value!";
        }
    }

    internal static LicenseValidator.LicenseStatus GetLicenseResult()
    {
        return licenseResult;
    }

    internal static void SetLicenseResult(LicenseValidator.LicenseStatus value)
    {
        licenseResult = value;
    }
}
