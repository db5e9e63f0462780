// Path helpers: binding paths ("<Keyboard>/space") and action paths ("Horizontal/Negative": action, then parameters).
using System;
using System.Linq;

namespace Soldanex.Controller.InputSystem
{
    public static class SoldanexInputSystem
    {
        public static string NewBindingPath(string device, string control) => $"<{device}>/{control}";

        // "Action/p1/p2" -> ("Action", ["p1", "p2"]); the parameters name the binding's part (Negative/Positive of an axis).
        public static (string action, string[] parameters) ParseActionPath(string path)
        {
            var parts = (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
            return parts.Length == 0 ? (path, new string[0]) : (parts[0], parts.Skip(1).ToArray());
        }
    }
}
