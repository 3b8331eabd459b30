/*
 * One target reported by the detector: the bin it was seen in and when it was received.
 */
using System;

namespace Livewire316.Models
{
    public class Target
    {
        public int Bin { get; set; }

        public DateTime Timestamp { get; set; }
    }
}
