/*
 * Maps rows of tShippingServiceProvider and resolves each row to an ILogistiker carrier object.
 * The static overload turns a numeric provider type into a new carrier instance. The parameterless
 * instance overload feeds it the row's ShippingServiceProviderType. The UShop overload falls back
 * to a name lookup through LogistikerUtils when the type has no match. Both instance overloads
 * keep the result in the logistiker field and reuse it on later calls as long as its Name has
 * content.
 */
using System.Collections.Generic;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exchange;
using Draderel.Common.Exchange.Logistiker;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.NewTable
{
  public sealed class TShippingServiceProvider : WawiTable
  {
    /// <summary>
    /// Cache shared by both instance GetLogistiker overloads; an entry whose Name is empty is
    /// looked up again rather than returned.
    /// </summary>
    private ILogistiker logistiker;

    public TShippingServiceProvider()
      : base(typeof (TShippingServiceProvider.Columns))
    {
    }

    public override string TableName => "tShippingServiceProvider";

    public int ShippingServiceProviderType
    {
      get
      {
        return this.GetInt32(1);
      }
      set
      {
        this[1] = value;
      }
    }

    public int TrackingServiceProviderType
    {
      get
      {
        return this.GetInt32(2);
      }
      set
      {
        this[2] = value;
      }
    }

    public int OrderNo
    {
      get
      {
        return this.GetInt32(3);
      }
      set
      {
        this[3] = value;
      }
    }

    public bool Beta
    {
      get
      {
        return this.DecodeIntBool(4);
      }
      set
      {
        this[4] = value;
      }
    }

    public bool Visible
    {
      get
      {
        return this.DecodeIntBool(5);
      }
      set
      {
        this[5] = value;
      }
    }

    public string Name
    {
      get
      {
        return (string) this[6];
      }
      set
      {
        this[6] = value;
      }
    }

    protected override void RegisterColumns()
    {
      this.RegisterColumn(0, "kShippingServiceProvider");
      this.RegisterColumn(1, "nShippingServiceProviderType");
      this.RegisterColumn(2, "nTrackingServiceProviderType");
      this.RegisterColumn(3, "nOrderNo");
      this.RegisterColumn(4, "nBeta");
      this.RegisterColumn(5, "nVisible");
      this.RegisterColumn(6, "cName");
    }

    public ILogistiker GetLogistiker(UShop uShop)
    {
      if (this.logistiker != null && TextUtils.HasContent(this.logistiker.Name))
        return this.logistiker;
      // The type-based mapping wins, and the row's Name is used only when the type maps to no
      // carrier, e.g. type 9 or any value above 13.
      var logistiker = this.GetLogistiker() ?? LogistikerUtils.GetLogistiker(uShop, this.Name);
      if (logistiker == null)
        return null;
      this.logistiker = logistiker;
      return this.logistiker;
    }

    public ILogistiker GetLogistiker()
    {
      if (this.logistiker != null && TextUtils.HasContent(this.logistiker.Name))
        return this.logistiker;
      var logistiker = TShippingServiceProvider.GetLogistiker(new int?(this.ShippingServiceProviderType));
      if (logistiker == null)
        return null;
      this.logistiker = logistiker;
      return this.logistiker;
    }

    /// <summary>
    /// Returns a fresh carrier object on each call, or null for a missing or negative type and for
    /// numbers without a case. Several numbers share a carrier: 0, 1, 2, 7 and 8 give DHL, and 4
    /// and 10 give Hermes, so 10 yields a new Hermes.
    /// </summary>
    public static ILogistiker GetLogistiker(int? shippingServiceProviderType)
    {
      int? nullable = shippingServiceProviderType;
      int num = 0;
      if ((nullable.GetValueOrDefault() < num ? (nullable.HasValue ? 1 : 0) : 0) != 0)
        return null;
      nullable = shippingServiceProviderType;
      if (nullable.HasValue)
      {
        switch ((uint) nullable.GetValueOrDefault())
        {
          case 0:
          case 1:
          case 2:
          case 7:
          case 8:
            return new DHL();
          case 3:
            return new DPD();
          case 4:
          case 10:
            return new Hermes();
          case 5:
            return new DeutschePost();
          case 6:
            return new UPS();
          case 11:
            return new GLS();
          case 12:
            return new ÖsterreichischePost();
          case 13:
            return new ParcelOne();
        }
      }
      return null;
    }

    public enum Columns
    {
      ID,
      ShippingServiceProviderType,
      TrackingServiceProviderType,
      OrderNo,
      Beta,
      Visible,
      Name,
    }
  }
}
