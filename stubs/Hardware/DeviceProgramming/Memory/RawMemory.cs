// Stands in for DeviceProgramming.Memory.RawMemory: the segments of an image to be flashed.
namespace DeviceProgramming.Memory
{
    using System.Collections.Generic;

    public class RawMemory
    {
        public List<Segment> Segments { get; } = new List<Segment>();

        /// <summary>
        /// Adds the segment unless it overlaps one already added.
        /// </summary>
        public bool TryAddSegment(Segment segment)
        {
            foreach (var existing in Segments)
            {
                if (segment.StartAddress < existing.EndAddress && existing.StartAddress < segment.EndAddress)
                {
                    return false;
                }
            }

            Segments.Add(segment);
            return true;
        }
    }
}
