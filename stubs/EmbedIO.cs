// Stand-in for the EmbedIO web framework, which is not served on NuGet: only the members that the
// controllers and Program call, routing each request over HttpListener and answering in JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using EmbedIO.Routing;
using EmbedIO.WebApi;
using Newtonsoft.Json;

namespace EmbedIO
{
    /// <summary>
    /// Only GET and POST exist in this stub, while EmbedIO's HttpVerbs also names other verbs such
    /// as Put and Delete.
    /// </summary>
    enum HttpVerbs { Get, Post }

    class HttpContext
    {
        private string body;

        public HttpListenerContext ListenerContext;

        public string Body => body ??= new StreamReader(ListenerContext.Request.InputStream).ReadToEnd();

        public Task<T> GetRequestDataAsync<T>() => Task.FromResult(JsonConvert.DeserializeObject<T>(Body));
    }

    class WebServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Func<HttpContext, Task<object>>> routes = new();
        private string baseRoute;

        public WebServer(string url)
        {
            listener.Prefixes.Add(url);
        }

        public WebServer WithWebApi(string baseRoute, Action<WebServer> configure)
        {
            this.baseRoute = baseRoute.TrimEnd('/');
            configure(this);
            return this;
        }

        public WebServer WithController<T>() where T : WebApiController, new()
        {
            foreach (var method in typeof(T).GetMethods())
            {
                var route = method.GetCustomAttribute<RouteAttribute>();
                if (route != null)
                {
                    routes[route.Verb.ToString().ToUpperInvariant() + " " + baseRoute + route.Route] =
                        context => InvokeAsync(new T { HttpContext = context }, method);
                }
            }
            return this;
        }

        public async Task RunAsync()
        {
            listener.Start();
            while (true)
            {
                _ = HandleAsync(await listener.GetContextAsync());
            }
        }

        private async Task HandleAsync(HttpListenerContext context)
        {
            var response = context.Response;
            object result;
            try
            {
                // A route matches only its exact verb and literal path, with no {name} parameters,
                // unlike EmbedIO's route templates.
                if (routes.TryGetValue(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath, out var route))
                {
                    result = await route(new HttpContext { ListenerContext = context });
                }
                else
                {
                    response.StatusCode = 404;
                    result = "Not found";
                }
            }
            catch (Exception e)
            {
                response.StatusCode = 500;
                result = e.Message;
            }

            response.ContentType = "application/json";
            response.OutputStream.Write(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result)));
            response.Close();
        }

        private static async Task<object> InvokeAsync(WebApiController controller, MethodInfo method)
        {
            var request = controller.HttpContext.ListenerContext.Request;
            // Every parameter without [FormData] is read from the query string by its name,
            // whatever its attributes, unlike EmbedIO, which binds query fields only for
            // [QueryField] parameters.
            var args = Array.ConvertAll(method.GetParameters(), p => p.IsDefined(typeof(FormDataAttribute))
                ? HttpUtility.ParseQueryString(controller.HttpContext.Body)
                : (object)request.QueryString[p.Name]);
            var result = method.Invoke(controller, BindingFlags.DoNotWrapExceptions, null, args, null);
            if (result is Task task)
            {
                await task;
                result = task.GetType().GetProperty("Result").GetValue(task);
            }
            return result;
        }
    }
}

namespace EmbedIO.Routing
{
    class RouteAttribute(HttpVerbs verb, string route) : Attribute
    {
        public HttpVerbs Verb { get; } = verb;
        public string Route { get; } = route;
    }
}

namespace EmbedIO.WebApi
{
    class WebApiController
    {
        public HttpContext HttpContext { get; set; }
    }

    class FormDataAttribute : Attribute { }

    class QueryFieldAttribute : Attribute { }
}
