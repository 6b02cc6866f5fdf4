/*
 * Wraps a row's writes as InformationBlock items, either one block holding every instruction or
 * pieces cut by Instructions.Blocs, and enumerates them so the caller can send each in turn.
 */
using System.Collections;
using System.Collections.Generic;
using RepGestionBase.Replication;

namespace RepMetier
{
    /// <summary>
    /// The writes of a row (TClassTable.Write) cut in blocks, each sent on its own to the
    /// replicator by the caller.
    /// </summary>
    public partial class BlockInstructions : IEnumerable<BlockInstructions.InformationBlock>
    {
        public partial class InformationBlock
        {
            readonly Instructions _Instructions;

            public InformationBlock(Instructions Instructions)
            {
                // A null list becomes an empty one, so GetInstuctions never returns null.
                _Instructions = Instructions ?? new Instructions();
            }

            public Instructions GetInstuctions() => _Instructions;
        }

        readonly List<InformationBlock> _Blocks = new List<InformationBlock>();

        public BlockInstructions() { }

        public BlockInstructions(Instructions Instructions, int TailleBloc = 0)
        {
            // Null or empty input gives no block at all (Count 0), not one empty block.
            if (Instructions == null || Instructions.Count == 0) return;
            // A size of zero or less keeps all instructions together in a single block.
            if (TailleBloc <= 0) { _Blocks.Add(new InformationBlock(Instructions)); return; }
            foreach (var b in Instructions.Blocs(TailleBloc)) _Blocks.Add(new InformationBlock(b));
        }

        public int Count => _Blocks.Count;

        public void Add(InformationBlock Block) => _Blocks.Add(Block);

        public IEnumerator<InformationBlock> GetEnumerator() => _Blocks.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _Blocks.GetEnumerator();
    }
}
