// Plays SharePoint's part for the SelviBex receivers, and no more: it finds the receiver that handles
// the event named on the command line, creates that event's properties, sets EventType and each
// Path=Value given, makes HttpContext.Current a request from this machine, creates the receiver
// and calls its handler. The receivers then write their audit records as they do in SharePoint.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using Microsoft.SharePoint;

namespace SelviBex.Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            Type[] receivers = { typeof(ListItemEvent.ListItemEvent), typeof(ListEvent.ListEvent), typeof(WebEvents.WebEvents), typeof(WorkFlow.WorkFlow) };
            MethodInfo handler = args.Length == 0 ? null : receivers
                .Select(type => type.GetMethod(args[0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                .FirstOrDefault(method => method != null);
            if (handler == null)
            {
                Console.Error.WriteLine("usage: SelviBex.Example.exe <EventName> [Path=Value ...], e.g. ItemAdded ListItem.Name=Plan.docx");
                return 2;
            }
            object properties = Activator.CreateInstance(handler.GetParameters()[0].ParameterType);
            Set(properties, "EventType", args[0]);
            foreach (string arg in args.Skip(1))
            {
                int equals = arg.IndexOf('=');
                Set(properties, arg.Substring(0, equals), arg.Substring(equals + 1));
            }
            // The receivers read HttpContext.Current in their constructors.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("/", Directory.GetCurrentDirectory(), "default.aspx", "", TextWriter.Null));
            object receiver = Activator.CreateInstance(handler.DeclaringType);
            handler.Invoke(receiver, new[] { properties });
            Console.WriteLine(handler.DeclaringType.Name + "." + handler.Name + " handled");
            return 0;
        }

        /// <summary>
        /// Sets a dotted path such as ListItem.ParentList.Title, creating the objects on the way; the
        /// rest of a path past AfterProperties or BeforeProperties is a column key. Enums are set by name.
        /// </summary>
        private static void Set(object target, string path, string value)
        {
            string[] parts = path.Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                if (target is SPItemEventDataCollection columns)
                {
                    columns[string.Join(".", parts.Skip(i))] = value;
                    return;
                }
                PropertyInfo property = target.GetType().GetProperty(parts[i]);
                if (i == parts.Length - 1)
                {
                    property.SetValue(target, property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, value) : Convert.ChangeType(value, property.PropertyType));
                    return;
                }
                object next = property.GetValue(target);
                if (next == null)
                {
                    next = Activator.CreateInstance(property.PropertyType);
                    property.SetValue(target, next);
                }
                target = next;
            }
        }
    }
}
