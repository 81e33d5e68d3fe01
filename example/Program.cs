using System;

namespace Garretor.Distributed.ID.Example
{
    public class Program
    {
        /// <summary>
        /// Prints three IDs for the node ID given as the first argument (1 when none is given).
        /// </summary>
        public static void Main(string[] args)
        {
            var config = new Config { NodeId = args.Length > 0 ? byte.Parse(args[0]) : (byte)1 };
            IIDGenerator<long> generator = new SnowFlakeIDGenerator(config.NodeId);
            for (var i = 0; i < 3; i++)
            {
                Console.WriteLine(generator.NextId());
            }
        }
    }
}
