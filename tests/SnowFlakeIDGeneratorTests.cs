/*
 * Tests how the snowflake generator packs time, datacenter, worker and sequence into a long, keeps
 * IDs unique under parallel calls, and range-checks its constructor. Fields are read back with
 * shifts and masks, and timestamps are bounded by clock readings taken around generation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xunit;

namespace Garretor.Distributed.ID.Tests
{
    public class SnowFlakeIDGeneratorTests
    {
        // 2021-02-02 01:00:00 UTC, the generator's default epoch.
        const long DefaultEpoch = 1612227600000L;

        static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        [Fact]
        public void NextIdHandsOutUniqueIdsHoldingTheNodeAndTime()
        {
            var generator = new SnowFlakeIDGenerator(workerId: 21, datacenterId: 9);
            IIDGenerator<long> ids = generator;
            var before = Now();
            // Four tasks each draw 10000 IDs through the interface; Result blocks until every list
            // is complete, so all 40000 exist before after is read.
            var perThread = Enumerable.Range(0, 4)
                .Select(_ => Task.Run(() => Enumerable.Range(0, 10000).Select(__ => ids.NextId()).ToList()))
                .Select(task => task.Result)
                .ToList();
            var after = Now();

            foreach (var list in perThread)
            {
                // Within one thread IDs must strictly increase even while other threads interleave
                // calls.
                Assert.True(list.Zip(list.Skip(1), (a, b) => a < b).All(increasing => increasing));
            }
            var all = perThread.SelectMany(list => list).ToList();
            Assert.Equal(all.Count, new HashSet<long>(all).Count);
            foreach (var id in all)
            {
                Assert.True(id > 0);
                // Default layout: 12 sequence bits, 5 worker bits at shift 12, 5 datacenter bits
                // at 17, time offset from 22.
                Assert.Equal(21, (id >> 12) & 31);
                Assert.Equal(9, (id >> 17) & 31);
                Assert.InRange((id >> 22) + DefaultEpoch, before, after);
            }
            Assert.Equal(all.Max(), generator.CurrentId);
        }

        [Fact]
        public void CustomLayoutPlacesFieldsAtItsOwnShifts()
        {
            var epoch = new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
            // Positional order is worker then datacenter; sequence takes the remaining 63 - 43 - 3
            // - 3 = 14 bits, so MaxSequence is 2^14 - 1 = 16383.
            var generator = new SnowFlakeIDGenerator(5, 6, datacenterIdBits: 3, workerIdBits: 3, dateTimeBits: 43, twEpoch: epoch);
            Assert.Equal(7, generator.MaxWorkerId);
            Assert.Equal(7, generator.MaxDatacenterId);
            Assert.Equal(16383, generator.MaxSequence);

            var before = Now();
            var id = generator.NextId();
            var after = Now();
            // The first ID carries sequence 0; worker sits at shift 14, datacenter at 14 + 3 = 17,
            // time at 17 + 3 = 20.
            Assert.Equal(0, id & 16383);
            Assert.Equal(5, (id >> 14) & 7);
            Assert.Equal(6, (id >> 17) & 7);
            Assert.InRange((id >> 20) + epoch, before, after);
        }

        /// <summary>
        /// Rejected: 32 exceeds the 5-bit maximum 31, widths of 0 or 6 bits, 40 or 44 time bits,
        /// and 8 over the 3-bit maximum 7; the final row is valid.
        /// </summary>
        [Theory]
        [InlineData(32, 0, 5, 5, 41, "workerId")]
        [InlineData(0, 32, 5, 5, 41, "datacenterId")]
        [InlineData(0, 0, 0, 5, 41, "datacenterIdBits")]
        [InlineData(0, 0, 6, 5, 41, "datacenterIdBits")]
        [InlineData(0, 0, 5, 6, 41, "workerIdBits")]
        [InlineData(0, 0, 5, 5, 40, "dateTimeBits")]
        [InlineData(0, 0, 5, 5, 44, "dateTimeBits")]
        [InlineData(8, 0, 5, 3, 41, "workerId")]
        [InlineData(31, 1, 1, 5, 43, null)]
        public void ConstructorChecksEachArgumentRange(byte workerId, byte datacenterId, byte datacenterIdBits,
            byte workerIdBits, byte dateTimeBits, string paramName)
        {
            var error = Record.Exception(() =>
                new SnowFlakeIDGenerator(workerId, datacenterId, datacenterIdBits, workerIdBits, dateTimeBits));
            if (paramName == null)
            {
                Assert.Null(error);
            }
            else
            {
                Assert.Equal(paramName, Assert.IsType<ArgumentOutOfRangeException>(error).ParamName);
            }
        }
    }
}
