using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.PlogConverter
{
    public class RenderCompleteEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Writes the warnings as one HTML page: a "MESSAGES" caption over a table, or "No Messages
    /// Generated". Notifier rewrites the caption and the closing "&lt;/body&gt;&lt;/html&gt;".
    /// </summary>
    public class HtmlPlogRenderer : IPlogRenderer
    {
        public HtmlPlogRenderer(RenderInfo renderInfo, IEnumerable<ErrorInfoAdapter> errors, IEnumerable<ErrorCodeMapping> errorCodeMappings)
        {
            RenderInfo = renderInfo;
            Errors = errors;
            ErrorCodeMappings = errorCodeMappings;
        }

        public event EventHandler<RenderCompleteEventArgs> RenderComplete;

        public string LogExtension => ".html";
        public RenderInfo RenderInfo { get; }
        public IEnumerable<ErrorInfoAdapter> Errors { get; }
        public IEnumerable<ErrorCodeMapping> ErrorCodeMappings { get; }

        public void Render(Stream writer = null)
        {
            var html = new StringBuilder()
                .AppendLine(@"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">")
                .AppendLine(@"<html xmlns=""http://www.w3.org/1999/xhtml"" lang=""en"">")
                .AppendLine(@"<head>")
                .AppendLine(@"<title>Messages</title>")
                .AppendLine(@"<meta http-equiv=""content-type"" content=""text/html; charset=utf-8""/>")
                .AppendLine(@"</head>")
                .AppendLine(@"<body>");

            if (!Errors.Any())
            {
                html.AppendLine("<h3>No Messages Generated</h3>");
            }
            else
            {
                html.AppendLine(@"<table style=""width: 100%; font: 12pt normal Century Gothic;"" >")
                    .AppendLine(@"<caption align=""left"" style=""font-weight: bold;"">MESSAGES</caption>")
                    .AppendLine("<tr><th>Location</th><th>Code</th><th>CWE</th><th>Message</th></tr>");
                foreach (var error in Errors.Select(adapter => adapter.ErrorInfo))
                {
                    var location = error.LineNumber > 0 ? $"{error.FileName}:{error.LineNumber}" : error.FileName;
                    html.Append("<tr><td>").Append(WebUtility.HtmlEncode(location)).Append("</td><td>")
                        .Append(Link(ErrorCodeUrlHelper.GetVivaUrlCode(error.ErrorCode, false), error.ErrorCode)).Append("</td><td>")
                        .Append(Link(ErrorCodeUrlHelper.GetCWEUrl(error), error.ToCWEString())).Append("</td><td>")
                        .Append(WebUtility.HtmlEncode(error.Message)).AppendLine("</td></tr>");
                }
                html.AppendLine("</table>");
            }

            html.Append("</body></html>");

            using (var streamWriter = new StreamWriter(writer, new UTF8Encoding(false), 4096, true))
            {
                streamWriter.Write(html.ToString());
            }

            RenderComplete?.Invoke(this, new RenderCompleteEventArgs());
        }

        private static string Link(string url, string text)
        {
            var encodedText = WebUtility.HtmlEncode(text);
            return string.IsNullOrEmpty(url) ? encodedText : $"<a href=\"{WebUtility.HtmlEncode(url)}\">{encodedText}</a>";
        }
    }
}
