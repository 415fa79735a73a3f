// Stand-in for the maker's RentLicensing library: there is never a rent licence, written from src/'s callers.
namespace RentLicensing
{
    public class RentStandalone
    {
        RentStandalone()
        {
        }

        /// <summary>
        /// The rent licence of this installation: none, always null.
        /// </summary>
        public static RentStandalone GetRentStandalone()
        {
            return null;
        }

        public void AppIsAlive() { }
        public void ReleaseLicense() { }
    }
}
