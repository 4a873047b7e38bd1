// Stand-in for the ExtremePlanner service: serves the add-in's four api/*.jsp calls from data.xml, on ASP.NET Core's own server.
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ExtremePlanner
{
    public class Program
    {
        // the service's data; changes live as long as the server runs
        private static XElement _Data;
        private static Object _DataMutex = new Object();

        public static void Main(string[] args)
        {
            _Data = XElement.Load(Path.Combine(AppContext.BaseDirectory, "data.xml"));

            WebApplication app = WebApplication.Create(args);
            app.Run(delegate(HttpContext context) { return Answer(context); });
            app.Run();
        }

        private static Task Answer(HttpContext context)
        {
            IQueryCollection query = context.Request.Query;
            XElement reply = null;
            lock (_DataMutex)
            {
                // every call carries the user's name and password
                string user = query["user"];
                bool known = false;
                foreach (XElement u in _Data.Elements("user"))
                {
                    known |= (string)u.Attribute("name") == user && (string)u.Attribute("password") == query["pwd"];
                }
                if (!known)
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return Task.CompletedTask;
                }

                switch (context.Request.Method + " " + context.Request.Path)
                {
                    case "GET /api/_login.jsp":
                        // marked HttpOnly, as a JSP server marks its session cookie
                        context.Response.Headers["Set-Cookie"] = String.Format("EPSESSIONID={0}; Path=/; HttpOnly", Guid.NewGuid().ToString("N"));
                        return Task.CompletedTask;

                    case "GET /api/get_projects.jsp":
                        reply = new XElement("projects", _Data.Elements("project"));
                        break;

                    case "GET /api/get_tasks.jsp":
                        // no assigned: every task; assigned empty: the caller's own; else that person's
                        string assigned = query.ContainsKey("assigned") ? query["assigned"].ToString() : null;
                        if (assigned == "")
                        {
                            assigned = user;
                        }
                        reply = new XElement("tasks", _Data.Element("states"));
                        foreach (XElement task in _Data.Elements("task"))
                        {
                            if ((string)task.Attribute("project") == query["projectId"] && (assigned == null || (string)task.Element("assigned") == assigned))
                            {
                                reply.Add(task);
                            }
                        }
                        break;

                    case "POST /api/update_task.jsp":
                        foreach (XElement task in _Data.Elements("task"))
                        {
                            if ((string)task.Element("id") != query["taskId"])
                            {
                                continue;
                            }
                            foreach (XElement status in _Data.Element("states").Elements())
                            {
                                if ((string)status.Element("id") == query["status"])
                                {
                                    task.SetElementValue("estimate", query["estimated"]);
                                    task.SetElementValue("completed", query["completed"]);
                                    task.SetElementValue("status", (string)status.Element("name"));
                                    return Task.CompletedTask;
                                }
                            }
                            context.Response.StatusCode = StatusCodes.Status400BadRequest;
                            return Task.CompletedTask;
                        }
                        context.Response.StatusCode = StatusCodes.Status404NotFound;
                        return Task.CompletedTask;

                    default:
                        context.Response.StatusCode = StatusCodes.Status404NotFound;
                        return Task.CompletedTask;
                }
            }
            context.Response.ContentType = "text/xml";
            return context.Response.WriteAsync(reply.ToString());
        }
    }
}
