/*
 * Maps a sequence one item at a time with AutoMapper, so an item whose mapping throws is dropped
 * and logged instead of failing the whole list. Failures go through LogError, which writes to the
 * static Logger when one is set and to the console otherwise. That Logger is shared by every
 * caller.
 */
using AutoMapper;
using NLog;
using System;
using System.Collections.Generic;

namespace VelvaTo.XD.Extensions
{
    public static class MapperSafeExtensions
    {
        public static ILogger Logger { get; set; }

        public static IEnumerable<TDestination> MapListSafe<TSource, TDestination>(
            this IMapper mapper,
            IEnumerable<TSource> list)
        {
            var result = new List<TDestination>();

            // The source sequence is enumerated once, and a null list throws here, outside the
            // per-item try.
            foreach (var item in list)
            {
                try
                {
                    var mapped = mapper.Map<TDestination>(item);
                    result.Add(mapped);
                }
                catch (Exception ex)
                {
                    LogError(item, ex);
                }
            }

            return result;
        }

        private static void LogError(object source, Exception ex)
        {
            string sourceData;

            try
            {
                // Serialization can itself throw, for example on a self-referencing object graph,
                // so this inner catch keeps the logging step from failing.
                sourceData = Newtonsoft.Json.JsonConvert.SerializeObject(source, Newtonsoft.Json.Formatting.Indented);
            }
            catch
            {
                sourceData = "! FAILED TO SERIALIZE SOURCE OBJECT";
            }

            var error = $@"
                === AUTO-MAPPER ITEM SKIPPED ===
                Source Type: {source?.GetType().FullName}
                Source Object JSON:
                {sourceData}

                ERROR MESSAGE: {ex.Message}
                STACK TRACE: {ex.StackTrace}
                =============================================
                ";
            if (Logger != null)
            {
                Logger.Error(error);
            }
            else
            {
                Console.WriteLine(error);
            }
        }
    }


}
