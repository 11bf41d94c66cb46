/*
 * Filters the given warnings once, by the levels and disabled codes in the parsed arguments, and
 * then hands that filtered list to each renderer it builds. Construct the factory first, then call
 * GetRenderService for each wanted render type. LoadSettings is separate and static: it
 * deserializes application settings from an XML file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BelraVex.ObmeRix;
using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.PlogConverter
{
    public class PlogRenderFactory
    {
        private readonly ParsedArguments _parsedArgs;
        private readonly IEnumerable<ErrorInfoAdapter> _errors;

        /// <summary>
        /// The warnings are filtered by the levels and disabled codes of the arguments. The HTML
        /// renderer logs nothing, so logger is not kept.
        /// </summary>
        public PlogRenderFactory(ParsedArguments parsedArgs, IEnumerable<ErrorInfoAdapter> errors, ILogger logger)
        {
            _parsedArgs = parsedArgs;
            // ToList fixes the filtered result at construction, so the filter runs only once and
            // every renderer shares the same list.
            _errors = Utils.FilterErrors(errors, parsedArgs, parsedArgs.DisabledErrorCodes).ToList();
        }

        /// <summary>
        /// Null for no path; throws SettingsLoadException when the file can't be read.
        /// </summary>
        public static ApplicationSettings LoadSettings(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }

            try
            {
                using (var stream = File.OpenRead(path))
                {
                    return (ApplicationSettings)new XmlSerializer(typeof(ApplicationSettings)).Deserialize(stream);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException || ex is ArgumentException)
            {
                // XmlSerializer wraps XML parse errors in InvalidOperationException, so the inner
                // message, when present, names the real cause.
                throw new SettingsLoadException($"Unable to load the settings file \"{path}\": {(ex.InnerException ?? ex).Message}", ex);
            }
        }

        public IPlogRenderer GetRenderService(LogRenderType renderType)
        {
            switch (renderType)
            {
                case LogRenderType.Html:
                    return new HtmlPlogRenderer(_parsedArgs.RenderInfo, _errors, _parsedArgs.ErrorCodeMappings);
                // Html is the only render type handled; any other value throws.
                default:
                    throw new NotSupportedException($"Render type \"{renderType}\" not supported");
            }
        }
    }
}
