// Stand-in for the WinRT Windows.Services.Store types (no WinRT projection for net48 is served). The Store is a
// billing service and is not rebuilt: this stand-in answers unpaid - no product, no active licence, no add-ons.
using System;
using System.Threading.Tasks;

namespace Windows.Services.Store
{
    public sealed class StorePrice
    {
        public string FormattedBasePrice { get; internal set; }
    }

    public sealed class StoreProduct
    {
        public StorePrice Price { get; internal set; }
    }

    public sealed class StoreProductResult
    {
        public StoreProduct Product { get; internal set; }

        public Exception ExtendedError { get; internal set; }
    }

    public sealed class StoreAppLicense
    {
        public bool IsActive { get; internal set; }

        public bool IsTrial { get; internal set; }

        public DateTimeOffset ExpirationDate { get; internal set; }

        public override string ToString()
        {
            return "IsActive: " + IsActive + ", IsTrial: " + IsTrial;
        }
    }

    public sealed class StoreContext
    {
        private StoreContext() { }

        public static StoreContext GetDefault() { return new StoreContext(); }

        public Task<StoreProductResult> GetStoreProductForCurrentAppAsync()
        {
            return Task.FromResult(new StoreProductResult
            {
                ExtendedError = new InvalidOperationException("This program is not a Store product.")
            });
        }

        public Task<StoreAppLicense> GetAppLicenseAsync()
        {
            return Task.FromResult(new StoreAppLicense());
        }
    }
}
