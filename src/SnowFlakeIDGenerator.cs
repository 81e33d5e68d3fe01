/*
 * Generates time-ordered 64-bit ids by packing the milliseconds since an epoch, a datacenter id, a
 * worker id and a per-millisecond sequence into one long. The constructor turns the chosen bit
 * widths into shift amounts and a sequence mask. NextId uses them under a lock that guards the
 * shared _lastTimestamp and _sequence. When the clock falls behind the last id or the sequence
 * runs out, TilNextMillis spins on TimeGen's UTC clock.
 */
using System;

using Garretor;


namespace Garretor.Distributed.ID
{
    public class SnowFlakeIDGenerator : IIDGenerator<long>
    {
        #region Config
        readonly long _twEpoch = 1612227600000L;//snowflake 起始时间戳 2021-02-02 01:00:00 UTC
        readonly byte _dateTimeBits = 41;
        readonly byte _datacenterIdBits = 5;
        readonly byte _workerIdBits = 5;
        readonly int _sequenceBits = 12;
        public long DatacenterId { get; protected set; }

        public long WorkerId { get; protected set; }
        public byte MaxDatacenterId { get; }
        public byte MaxWorkerId { get; }
        public long MaxSequence { get; }
        /// <summary>
        /// Per-millisecond counter and the timestamp of the last issued id; NextId reads and writes
        /// both only inside its lock.
        /// </summary>
        long _sequence = 0L;
        long _lastTimestamp = -1L;
        readonly int _workerIdShift;
        readonly int _datacenterIdShift;
        readonly int _timestampLeftShift;
        readonly long _sequenceMask;
        readonly object _lock = new object();
        #endregion
        public SnowFlakeIDGenerator(byte workerId,
            byte datacenterId = 0,
            //datacenter 位长
            byte datacenterIdBits = 5,

             //worker     位长
            byte workerIdBits = 5,
             //时间戳    位长
            byte dateTimeBits = 41,
            long twEpoch = 1612227600000L//snowflake 起始时间戳 2021-02-02 01:00:00 UTC
            )

        {
            Check.Range(nameof(datacenterIdBits), datacenterIdBits, 1, 5);
            Check.Range(nameof(workerIdBits), workerIdBits, 1, 5);
            Check.Range(nameof(dateTimeBits), dateTimeBits, 41, 43);
            _dateTimeBits = dateTimeBits;
            _twEpoch = twEpoch;
            _datacenterIdBits = datacenterIdBits;
            _workerIdBits = workerIdBits;
            // The sequence gets whatever the id fields leave of the 63 non-sign bits; for example,
            // widths of 43, 5 and 5 leave 10 bits and a mask of 1023.
            _sequenceBits = 63 - _dateTimeBits - datacenterIdBits - workerIdBits;
            //最大数据中心位数量
            MaxDatacenterId = (byte)(-1L ^ (-1L << _datacenterIdBits));
            //最大机器位数量
            MaxWorkerId = (byte)(-1L ^ (-1L << _workerIdBits));
            //机器ID偏左移 12位
            _workerIdShift = _sequenceBits;
            //数据中心ID左移 17位
            _datacenterIdShift = _sequenceBits + _workerIdBits;
            //时间戳左移 22位
            _timestampLeftShift = _sequenceBits + _workerIdBits + _datacenterIdBits;
            //生成序列的掩码,这里为4095 (0b111111111111=0xfff=4095)
            _sequenceMask = -1L ^ (-1L << _sequenceBits);
            MaxSequence = _sequenceMask;
            WorkerId = workerId;
            DatacenterId = datacenterId;
            // The ids are checked only after the maxima are set, because the maxima depend on the
            // bit widths; with 5 bits the limit is 31.
            Check.Range(nameof(datacenterId), datacenterId, 0, MaxDatacenterId);
            Check.Range(nameof(workerId), workerId, 0, MaxWorkerId);
        }
        public long CurrentId { get; private set; }
        public long NextId()
        {
            lock (_lock)
            {
                var timestamp = TimeGen();
                // If the clock has moved backwards, wait until it passes the last timestamp
                // instead of reusing that timestamp.
                if (timestamp < _lastTimestamp)
                {
                    timestamp = TilNextMillis(_lastTimestamp);
                }
                else if (_lastTimestamp == timestamp)
                {
                    // Masking wraps the counter to zero after the mask value (4095 + 1 gives 0),
                    // which means this millisecond is used up.
                    _sequence = (_sequence + 1) & _sequenceMask;
                    if (_sequence == 0)
                    {
                        Console.WriteLine("序列号用完");
                        timestamp = TilNextMillis(_lastTimestamp);
                    }
                }
                else
                {
                    _sequence = 0;
                }
                _lastTimestamp = timestamp;
                // Each field is ORed into its own bit range; the result stays non-negative while
                // the elapsed milliseconds fit in the timestamp bits.
                CurrentId = ((timestamp - _twEpoch) << _timestampLeftShift)
                    | (DatacenterId << _datacenterIdShift)
                    | (WorkerId << _workerIdShift) | _sequence;
                return CurrentId;
            }
        }
        private long TilNextMillis(long lastTimestamp)
        {
            var timestamp = TimeGen();
            // Busy-waits, re-reading the clock until it moves strictly past the given millisecond.
            while (timestamp <= lastTimestamp)
            {
                timestamp = TimeGen();
            }
            return timestamp;
        }
        private long TimeGen()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}
