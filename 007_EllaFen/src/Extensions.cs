/*
 * Builds a JavaScript call from a function name and its arguments, runs it in a WebView2 page, and
 * returns the JSON-encoded result string that ExecuteScriptAsync gives back.
 */
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace EllaFen
{
    public static class Extensions
    {
        /// <summary>
        /// Calls a JavaScript function in the page, passing each parameter JSON-serialized.
        /// </summary>
        public static async Task<string> ExecuteScriptFunctionAsync(this WebView2 webView2, string functionName, params object[] parameters)
        {
            string script = functionName + "(";
            if (parameters != null)
            {
                for (var i = 0; i < parameters.Length; i++)
                {
                    // Each argument becomes a JSON literal and the arguments are joined by commas,
                    // so "alert", "hi", 3 gives alert("hi", 3); and a null array gives alert();
                    script += JsonConvert.SerializeObject(parameters[i]);
                    if (i < parameters.Length - 1) script += ", ";
                }
            }
            script += ");";
            return await webView2.ExecuteScriptAsync(script);
        }
    }
}
