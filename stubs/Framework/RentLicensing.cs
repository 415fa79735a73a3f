// Stand-in for the maker's RentLicensing library: there is never a rent licence, written from src/'s callers.
using System;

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

        public DateTime LastAlive { get; private set; }
        public bool Released { get; private set; }
        public void AppIsAlive() { LastAlive = DateTime.Now; }
        public void ReleaseLicense() { Released = true; }
    }
}
