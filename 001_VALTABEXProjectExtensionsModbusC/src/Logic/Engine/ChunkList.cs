/*
 * A generic list built from an existing collection's elements, carrying a writable chunk count and
 * its UTC creation time.
 */
using System;
using System.Collections.Generic;

namespace VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine
{

    /// <summary>
    /// Chunk 리스트
    /// </summary>
    public class ChunkList<T> : List<T>
    {
        public int ChunkCount = 0;
        /// <summary>
        /// Captured once, in UTC, when the instance is created.
        /// </summary>
        public readonly DateTime CreationTime = DateTime.UtcNow;
        public ChunkList(IEnumerable<T> collection) : base(collection)
        {

        }
    }
}
