// ASP.NET generates this class from a Global.asax in a web site; the site has none, so it is declared here
// for the page's ApplicationInstance property. A Global.asax would make Mono generate a second one (CS0146).
namespace ASP
{
    public class global_asax : System.Web.HttpApplication { }
}
