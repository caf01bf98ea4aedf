/*
 * Publicly writable static strings holding a company's name, managing director, postal address,
 * phone and fax numbers, mail and web addresses, tax and VAT numbers, commercial register entry
 * and bank details. The fields are not readonly or const, so any code can replace them at runtime
 * and every later reader sees the change.
 */
namespace Draderel.Utils
{
    public static class CompanyConstants
    {
        public static string marcossoftwareCompanyName = "Example Software GmbH";
        public static string marcossoftwareGeschäftsführer = "Max Mustermann";
        public static string marcossoftwareStreet = "Musterstraße";
        public static string marcossoftwareHouseNumber = "1";
        public static string marcossoftwareZipCode = "12345";
        public static string marcossoftwareCity = "Musterstadt";
        public static string marcossoftwareCountry = "Deutschland";
        public static string marcossoftwareTelephone = "+49 (0)000 - 000 00 000";
        public static string marcossoftwareFax = "+49 (0)000 - 000 00 001";
        public static string marcossoftwareMail = "info@example-software.example";
        public static string marcossoftwareWeb = "www.example-software.example";
        public static string marcossoftwareUstIdNr = "DE000000000";
        public static string marcossoftwareSteuerNr = @"000 / 0000 / 0000";
        public static string marcossoftwareHRB = "HRB 00000 AG Musterstadt";
        /// <summary>
        /// Kept with spaces as printed; BankUtils.ValidateIban strips spaces before it checks a
        /// value like this.
        /// </summary>
        public static string marcossoftwareIBAN = "DE00 0000 0000 0000 0000 00";
        public static string marcossoftwareBIC = "DEUTDEDBKOE";
        public static string marcossoftwareBank = "Deutsche Bank";
    }
}
