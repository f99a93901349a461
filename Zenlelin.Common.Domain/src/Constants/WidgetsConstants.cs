/*
 * Text templates and keys for a generated web project: a React entry script, an IIS rewrite config
 * and an API-base helper for the front end, plus C# sources for an Entity Framework context and a
 * per-table Web API controller. The C# templates are composite format strings, so doubled braces
 * become single braces once formatted and {0}, {1} and {2} take the supplied values. The API
 * project name is joined in by concatenation during static initialization. The controller copies
 * values between an entity and its Dto by property name, so every property on either side needs a
 * same-named counterpart.
 */
namespace Zenlelin.Common.Domain.Constants
{
    public static class WidgetsConstants
    {
        /// <summary>
        /// This is joined into DBContext and ControllerText during static initialization. Static
        /// readonly fields initialize in textual order, so it must stay declared above them.
        /// Otherwise they would read null, which concatenates as an empty string and gives a
        /// namespace of ".Data".
        /// </summary>
        public static readonly string BaseApiProjectName = "ApiTemplate";
        /// <summary>
        /// This must equal the import.meta.env.VITE_ServerPort name read in FEHelperFileText,
        /// because Vite exposes only VITE_-prefixed variables to client code.
        /// </summary>
        public static readonly string FrontEndServerPortKey = "VITE_ServerPort";
        /// <summary>
        /// This pairs with the SSL branch of getApiBase, which is taken when the page protocol
        /// contains https.
        /// </summary>
        public static readonly string FrontEndServerSslPortKey = "VITE_ServerSslPort";

        /// <summary>
        /// With the closing tag, this brackets the title text, for example &lt;title&gt;OBS
        /// Remote&lt;/title&gt; when the title is ObsRemoteSiteTitle.
        /// </summary>
        public static readonly string FrontEndSiteTitleOpenTag = "<title>";
        public static readonly string FrontEndSiteTitleCloseTag = "</title>";
        public static readonly string ObsRemoteSiteTitle = "OBS Remote";
        /// <summary>
        /// This matches a link element whose first attribute is rel set to icon in single or double
        /// quotes, up to the first following '&gt;'. Because \s+ must sit directly between link and
        /// rel, &lt;link rel='icon' href='/a.svg'&gt; matches but &lt;link href='/a.svg'
        /// rel='icon'&gt; does not. The verbatim string doubles the quote, which yields the
        /// character class ["'].
        /// </summary>
        public static readonly string FrontEndFaviconLinkTagPattern = @"<link\s+rel=[""']icon[""'][^>]*>";

        /// <summary>
        /// This is a placeholder token; the ## delimiters keep it from colliding with ordinary
        /// configuration text.
        /// </summary>
        public static readonly string ConnectionStringStub = "##CONNECTION_STRING##";
        /// <summary>
        /// The table and front-end snapshots use separate file names, so neither overwrites the
        /// other when they share a directory.
        /// </summary>
        public static readonly string TablesSnapshotFileName = "tables.snapshot";
        public static readonly string FrontEndSnapshotFileName = "frontend.snapshot";
        /// <summary>
        /// Held as a string, this compares as text, so in ordinal order "10" sorts before "2".
        /// </summary>
        public static readonly string FrontEndBuildVersion = "1";

        /// <summary>
        /// This is the Vite entry script. One QueryClient is created at module load and shared
        /// through QueryClientProvider, so every component under App reads the same query cache.
        /// The @/ imports depend on an @ path alias being configured for the front-end build.
        /// </summary>
        public static readonly string TanstackMainJsxFileText = @"import React from 'react'
import ReactDOM from 'react-dom/client'
import App from '@/App.jsx'
import '@/index.css'
import { QueryClient, QueryClientProvider } from '@tanstack/react-query';
 
const queryClient = new QueryClient();
 
ReactDOM.createRoot(document.getElementById('root')).render(
    <QueryClientProvider client={queryClient}>
        <App />
    </QueryClientProvider>
)";
        /// <summary>
        /// This is an IIS URL Rewrite rule for a single-page app. A request that matches neither an
        /// existing file nor an existing directory is rewritten, not redirected, to /index.html. A
        /// refreshed deep link such as /settings therefore gets the app shell, and the client
        /// router resolves it, while real assets still bypass the rule.
        /// </summary>
        public static readonly string FEWebConfigFileText = @"<configuration>
  <system.webServer>
    <rewrite>
      <rules>
        <rule name=""React Routes"" stopProcessing=""true"">
          <match url="".*"" />
          <conditions logicalGrouping=""MatchAll"">
            <add input=""{REQUEST_FILENAME}"" matchType=""IsFile"" negate=""true"" />
            <add input=""{REQUEST_FILENAME}"" matchType=""IsDirectory"" negate=""true"" />
          </conditions>
          <action type=""Rewrite"" url=""/index.html"" />
        </rule>
      </rules>
    </rewrite>
  </system.webServer>
</configuration>";

        /// <summary>
        /// This builds the API root from the page's own location. For an https page on host box
        /// with VITE_ServerSslPort 44301, it joins https, box, port 44301 and /api. On http it uses
        /// VITE_ServerPort instead, and includes('https') tests the protocol string, which is
        /// "https:" or "http:".
        /// </summary>
        public static readonly string FEHelperFileText = @"const Helper = {
    getApiBase() {
        const port = window.location.protocol.includes('https')
        ? import.meta.env.VITE_ServerSslPort : import.meta.env.VITE_ServerPort

        return `${window.location.protocol}//${window.location.hostname}:${port}/api`
    }
}

export default Helper";

        /// <summary>
        /// This is the Entity Framework 6 context template. The base("DefaultConnection") call
        /// makes EF resolve a connection string of that name. {0} receives the member declarations
        /// and must declare the sets that ControllerText's {1} names, because the controller reads
        /// _db.{1}. The namespace part is concatenated before formatting and holds no placeholder.
        /// </summary>
        public static readonly string DBContext = @"using System.Data.Entity;

namespace " + BaseApiProjectName + @".Data
{{
    public class CustomDbContext : DbContext
    {{
        public CustomDbContext() : base(""DefaultConnection"") {{ }}
        {0}
    }}
}}";

        /// <summary>
        /// This is the controller template: {0} is the entity class (also {0}Dto, {0}Controller and
        /// route api/{0}/bulk), {1} is the context set and {2} is the key type. With no q,
        /// GetFiltered maps every row to the Dto and parses JSON text into object-typed Dto
        /// properties. Otherwise q is a JSON array: [{"status":"open"},"-created_date",10] keeps
        /// status == open, sorts descending and takes 10, skipping unknown fields. Create and
        /// BulkCreate fill an empty id with a new Guid and stamp created_date and updated_date. The
        /// patch Update writes only listed properties, storing arrays and objects as JSON text.
        /// </summary>
        public static readonly string ControllerText = @"using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Web.Http;
using " + BaseApiProjectName + @".Data;
using System.Reflection;
using System.Collections.Generic;
using System.Linq.Dynamic;
using Newtonsoft.Json;

namespace " + BaseApiProjectName + @".Controllers
{{
    public class {0}Controller : ApiController
    {{
        private readonly CustomDbContext _db = new CustomDbContext();

        [HttpGet]
        public IHttpActionResult GetFiltered(string q = null)
        {{
            if (q == null)
            {{
                var resultQuery = _db.{1}.ToList();

                var result = new List<{0}Dto>();
                foreach (var queryObject in resultQuery)
                {{
                    var resultOjbect = new {0}Dto();

                    var properties = typeof({0}).GetProperties();
                    foreach (var prop in properties)
                    {{
                        var value = prop.GetValue(queryObject);
                        var toAddProp = typeof({0}Dto).GetProperty(prop.Name);

                        if (toAddProp.PropertyType == typeof(object) &&
                            prop.PropertyType == typeof(string) && value != null)
                        {{
                            try
                            {{
                                var obj = JsonConvert.DeserializeObject(value.ToString());
                                toAddProp.SetValue(resultOjbect, obj);
                            }}
                            catch
                            {{
                                toAddProp.SetValue(resultOjbect, value);
                            }}
                        }}
                        else
                        {{
                            toAddProp.SetValue(resultOjbect, value);
                        }}
                    }}

                    result.Add(resultOjbect);
                }}

                return Ok(result);
            }}
            // 1. Direct reference to the DbSet to avoid Reflection errors
            IQueryable query = _db.{1};

            if (string.IsNullOrEmpty(q))
                return Ok(query.Cast<{0}>().ToList());

            try
            {{
                // Parse the 'q' parameter which we wrapped in [ ] on the frontend
                var args = JArray.Parse(q);

                // SCENARIO 1, 2, & 3: Handle the Filter Object (Always index 0)
                if (args.Count > 0 && args[0].Type == JTokenType.Object)
                {{
                    var filterObj = (JObject)args[0];
                    foreach (var property in filterObj.Properties())
                    {{
                        if (typeof({0}).GetProperty(property.Name, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance) == null)
                            continue;
                        object val = ((JValue)property.Value).Value;
                        Guid guidOutput;
                        if (val != null && Guid.TryParse(val.ToString(), out guidOutput))
                        {{
                            val = guidOutput;
                        }}
                        // Static call to DynamicQueryable prevents 'Where' not found errors
                        try
                        {{
                            query = DynamicQueryable.Where(query, property.Name + ""== @0"", val);
                        }}
                        catch
                        {{
                            try
                            {{
                                query = DynamicQueryable.Where(query, property.Name + ""== @0"", val.ToString());
                            }}
                            catch {{ }}
                        }}
                    }}
                }}

                // SCENARIO 1 & 3: Handle Sort (Always index 1)
                if (args.Count > 1 && args[1].Type == JTokenType.String)
                {{
                    string sortExpr = args[1].ToString();
                    bool isDesc = sortExpr.StartsWith(""-"");
                    string field = sortExpr;
                    if (isDesc)
                    {{
                        field = sortExpr.Substring(1);
                    }}

                    string setIsDesc = """";
                    if (isDesc)
                    {{
                        setIsDesc = ""descending"";
                    }}

                    if (typeof({0}).GetProperty(field, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance) != null)
                        query = DynamicQueryable.OrderBy(query, field + "" "" + setIsDesc);
                }}

                // SCENARIO 1 & 3: Handle Limit (Always index 2)
                if (args.Count > 2)
                {{
                    int limit;
                    if (int.TryParse(args[2].ToString(), out limit))
                    {{
                        query = DynamicQueryable.Take(query, limit);
                    }}
                }}

                // Final materialization
                var resultQuery = query.Cast<{0}>().ToList();

                var result = new List<{0}Dto>();
                foreach (var queryObject in resultQuery)
                {{
                    var resultOjbect = new {0}Dto();

                    var properties = typeof({0}).GetProperties();
                    foreach (var prop in properties)
                    {{
                        var value = prop.GetValue(queryObject);
                        var toAddProp = typeof({0}Dto).GetProperty(prop.Name);

                        if (toAddProp.PropertyType == typeof(object) &&
                            prop.PropertyType == typeof(string) && value != null)
                        {{
                            try
                            {{
                                var obj = JsonConvert.DeserializeObject(value.ToString());
                                toAddProp.SetValue(resultOjbect, obj);
                            }}
                            catch
                            {{
                                toAddProp.SetValue(resultOjbect, value);
                            }}
                        }}
                        else
                        {{
                            toAddProp.SetValue(resultOjbect, value);
                        }}
                    }}

                    result.Add(resultOjbect);
                }}

                return Ok(result);
            }}
            catch (Exception ex)
            {{
                // Helpful for debugging if a property name doesn't match the C# model
                return BadRequest(""LINQ Error: "" + ex.Message);
            }}
        }}

        [HttpPost]
        public IHttpActionResult Create([FromBody] {0}Dto model)
        {{
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            // ===== AUTO-SET GUID ID IF EXISTS =====
            var idProp = typeof({0}Dto).GetProperty(""id"");
            if (idProp != null && idProp.PropertyType == typeof(Guid))
            {{
                var value = (Guid)idProp.GetValue(model);
                if (value == Guid.Empty)
                    idProp.SetValue(model, Guid.NewGuid());
            }}
            else if (idProp != null && idProp.PropertyType == typeof(string))
            {{
                var value = (string)idProp.GetValue(model);
                if (string.IsNullOrEmpty(value))
                    idProp.SetValue(model, Guid.NewGuid().ToString());
            }}

            // ===== AUTO-SET CREATED DATE IF EXISTS =====
            var createdProps = new[] {{ ""created_date"", ""updated_date"" }};
            foreach (var propName in createdProps)
            {{
                var prop = typeof({0}Dto).GetProperty(propName);
                if (prop != null && prop.PropertyType == typeof(DateTime))
                {{
                    prop.SetValue(model, DateTime.UtcNow);
                }}
            }}

            var modelToAdd = new {0}();

            var properties = typeof({0}Dto).GetProperties();
            foreach (var prop in properties)
            {{
                var value = prop.GetValue(model);
                var toAddProp = typeof({0}).GetProperty(prop.Name);

                if (toAddProp.PropertyType == typeof(string) &&
                    prop.PropertyType != typeof(string) && value != null)
                {{
                    toAddProp.SetValue(modelToAdd, value.ToString());
                }}
                else
                {{
                    toAddProp.SetValue(modelToAdd, value);
                }}
            }}

            _db.{1}.Add(modelToAdd);
            _db.SaveChanges();

            return Ok();
        }}

        [HttpPost]
        [Route(""api/{0}/bulk"")]
        public IHttpActionResult BulkCreate([FromBody] List<{0}Dto> models)
        {{
            if (models == null || !models.Any())
            {{
                return BadRequest(""No data provided for bulk creation."");
            }}

            var modelsToAdd = new List<{0}>();

            foreach (var model in models)
            {{
                var idProp = typeof({0}Dto).GetProperty(""id"");
                if (idProp != null && idProp.PropertyType == typeof(Guid))
                {{
                    var value = (Guid)idProp.GetValue(model);
                    if (value == Guid.Empty)
                        idProp.SetValue(model, Guid.NewGuid());
                }}
                if (idProp != null && idProp.PropertyType == typeof(string))
                {{
                    var value = (string)idProp.GetValue(model);
                    if (string.IsNullOrEmpty(value))
                        idProp.SetValue(model, Guid.NewGuid().ToString());
                }}

                // ===== AUTO-SET CREATED DATE IF EXISTS =====
                var createdProps = new[] {{ ""created_date"", ""updated_date"" }};
                foreach (var propName in createdProps)
                {{
                    var prop = typeof({0}Dto).GetProperty(propName);
                    if (prop != null && prop.PropertyType == typeof(DateTime))
                    {{
                        prop.SetValue(model, DateTime.UtcNow);
                    }}
                }}

                var modelToAdd = new {0}();

                var properties = typeof({0}Dto).GetProperties();
                foreach (var prop in properties)
                {{
                    var value = prop.GetValue(model);
                    var toAddProp = typeof({0}).GetProperty(prop.Name);

                    if (toAddProp.PropertyType == typeof(string) &&
                        prop.PropertyType != typeof(string) && value != null)
                    {{
                        toAddProp.SetValue(modelToAdd, value.ToString());
                    }}
                    else
                    {{
                        toAddProp.SetValue(modelToAdd, value);
                    }}
                }}

                modelsToAdd.Add(modelToAdd);
            }}

            _db.{1}.AddRange(modelsToAdd);
            _db.SaveChanges();

            return Ok();
        }}

        [HttpPut]
        public IHttpActionResult Update([FromBody] {0} model)
        {{
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            var existing = _db.{1}.Find(model.id);
            if (existing == null)
                return NotFound();

            var prop = typeof({0}).GetProperty(""updated_date"");
            if (prop != null && prop.PropertyType == typeof(DateTime))
            {{
                prop.SetValue(model, DateTime.UtcNow);
            }}
            
            _db.Entry(existing).CurrentValues.SetValues(model);
            _db.SaveChanges();

            return Ok();
        }}

        [HttpPut]
        public IHttpActionResult Update({2} id, [FromBody] JObject patch)
        {{
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            var existing = _db.{1}.Find(id);
            if (existing == null)
                return NotFound();

            // Update only fields provided from JS
            foreach (var prop in patch.Properties())
            {{
                var property = existing.GetType().GetProperty(prop.Name, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
                if (property != null && property.CanWrite)
                {{
                    if (prop.Value.Type == JTokenType.Array || prop.Value.Type == JTokenType.Object)
                    {{
                        prop.Value = prop.Value.ToString();
                    }}
                    var value = prop.Value.ToObject(property.PropertyType);
                    property.SetValue(existing, value);
                }}
            }}

            var updatedProp = existing.GetType().GetProperty(""updated_date"", BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
            if (updatedProp != null && updatedProp.PropertyType == typeof(DateTime))
            {{
                //updatedProp.SetValue(patch, DateTime.UtcNow);
            }}

            _db.Entry(existing).CurrentValues.SetValues(patch);
            _db.SaveChanges();

            return Ok();
        }}

        [HttpDelete]
        public IHttpActionResult Delete({2} id)
        {{
            var existing = _db.{1}.Find(id);
            if (existing == null)
                return NotFound();

            _db.{1}.Remove(existing);
            _db.SaveChanges();

            return Ok();
        }}
    }}
}}
";
    }
}
