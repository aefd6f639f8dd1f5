/*
 * Manual test routines run against the wellsite database context. One recomputes each document's
 * stored size from the byte length of its front page and writes back only the rows where the
 * stored value differs. The other runs well and agreement item arrays through sample OData query
 * strings. The generic helper builds a temporary EDM model and Web API request for the element
 * type, parses the query string, and applies only $filter and then $orderby to the in-memory
 * array.
 */
using System.Linq;
using System.Net.Http;
using Qualara.Db;
using qualara.Helpers;
using LinqToDB;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Builder;
using Microsoft.OData.Edm;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.AspNet.OData.Query;
using qualara.Api;
using System.Web.Http;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using NLog;

namespace dornenix.Test
{
   internal static partial class TestClass
   {
      static void UpdateDocObjectSize()
      {
         using (var db = QualaraDataHelper.CreateWellsiteContext())
         {
            // The length is computed in SQL and mismatched rows are selected there; ToArray
            // materializes the list before any update is issued.
            var items = db.QUALARA_doc_object.Select(f => new { dbid = f.dbid, size = f.size, CalcSize = QueryHelper.SqlDataLength(f.frontPage) }).Where(f => f.size != f.CalcSize).ToArray();
            foreach (var item in items)
            {
               // Issues one UPDATE per mismatched row, keyed by dbid.
               db.QUALARA_doc_object.Where(f => f.dbid == item.dbid).Set(f => f.size, item.CalcSize).Update();

            }
            QualaraHelper.WriteEntry(Log, "Обновлено записей: " + items.Length);
         }
      }
      static void TestOData()
      {
         using (var db = QualaraDataHelper.CreateWellsiteContext())
         {
            ApplyODataQueryString(QualaraDataHelper.GetWellDocOdataItems(db, Identity, null, true), "$filter=DrillBegin%20ge%202016-01-02T00:00:00Z");
            ApplyODataQueryString(QualaraDataHelper.GetWellDocOdataItems(db, Identity, null, true), "$count?$filter=DrillBegin%20ge%202016-01-02");
            ApplyODataQueryString(QualaraDataHelper.GetWellDocOdataItems(db, Identity, null, true), "$count?$filter=DrillBegin%20ge%202016-01-02");
            ApplyODataQueryString(QualaraDataHelper.GetWellDocOdataItems(db, Identity, null, true), "$orderby=LocalityName");
            ApplyODataQueryString(QualaraAnaliticHelperEx.GetAgreementItems(), "$search=Примерск");
            ApplyODataQueryString(QualaraAnaliticHelperEx.GetAgreementItems(), "$filter=contains(branchName, 'Примерскнефть')");
            ApplyODataQueryString(QualaraAnaliticHelperEx.GetAgreementItems(), "$filter=year(startDate) le 2012 and year(finalDate) ge 2012 and contains(serviceCode, '10202') and startDate lt 2015-08-25 and 2015-08-25 lt finalDate");

            

         }
      }
      static T[] ApplyODataQueryString<T>(T[] result, string odataQuery) where T : class
      {
         var modelBuilder = new ODataConventionModelBuilder();
         // The entity set is named after the type, so it matches the URL segment built below.
         modelBuilder.EntitySet<T>(typeof(T).Name);
         var model = modelBuilder.GetEdmModel();
         var url = string.Format("http://localhost/site/odata/{0}?" + odataQuery, typeof(T).Name);
         var request = new HttpRequestMessage(HttpMethod.Get, url);
         var config = new HttpConfiguration();
         // Dependency injection and initialization must happen before the request gets this
         // configuration, or the OData path and query options cannot resolve their services.
         config.EnableDependencyInjection();
         config.EnsureInitialized();
         request.SetConfiguration(config);
         var path = request.ODataProperties().Path;

         var context = new ODataQueryContext(model, typeof(T), path);
         context.DefaultQuerySettings.EnableCount = true;
         context.DefaultQuerySettings.EnableExpand = true;
         context.DefaultQuerySettings.EnableFilter = true;
         context.DefaultQuerySettings.EnableFilter = true;
         context.DefaultQuerySettings.EnableOrderBy = true;
         context.DefaultQuerySettings.EnableSelect = true;
         context.DefaultQuerySettings.MaxTop = 32767;

         // Parses every query option in the URL, but only filter and orderby are applied below.
         var options = new ODataQueryOptions<T>(context, request);

         IQueryable iresult = result.AsQueryable();
         var settings = new ODataQuerySettings();
         // A query with neither option returns the input items unchanged.
         if (options.Filter != null)
         {
            iresult = options.Filter.ApplyTo(iresult, settings);
         }
         if (options.OrderBy != null)
         {
            iresult = options.OrderBy.ApplyTo(iresult, settings);
         }
         // Cast restores the element type lost by the non-generic IQueryable before copying into a
         // new array.
         return iresult.Cast<T>().ToArray();
      }
   }
}
