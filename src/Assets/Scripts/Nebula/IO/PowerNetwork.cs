/*
 * Keeps a power network as a graph of nodes plus int id lists for consumers, generators,
 * accumulators and exchangers, and writes and reads it with BinaryWriter and BinaryReader. Export
 * writes a leading int, the id and every count, then each node and each id list. Import reads the
 * same layout back in the same order. Nodes hold their links as Node references but store them on
 * disk as node ids. Import therefore reads every node first and only then turns the stored ids
 * back into references.
 */
using System.Collections.Generic;
using System.IO;

public class PowerNetwork
{
    public int id;
    public List<PowerNetworkStructures.Node> nodes;

    public List<int> consumers;
    public List<int> generators;
    public List<int> accumulators;
    public List<int> exchangers;
    public long energyRequired;
    public long energyServed;
    public long energyCapacity;
    public long energyAccumulated;
    public long energyExchanged;
    public long energyStored;
    public double consumerRatio;
    public double generaterRatio;

    // serialization
    static Dictionary<int, int> _loading_tmp;

    public PowerNetwork()
    {
    }

    /// <summary>
    /// Creates each list with capacity 32 only when it is null, so a reused network keeps its list
    /// objects and only empties them. The energy totals and ratios are left unchanged. Import
    /// appends to these lists without creating them, so Reset must run before Import.
    /// </summary>
    public void Reset(int _newId)
    {
        id = _newId;

        if (nodes == null)
        {
            nodes = new List<PowerNetworkStructures.Node>(32);
        }
        if (consumers == null)
        {
            consumers = new List<int>(32);
        }
        if (generators == null)
        {
            generators = new List<int>(32);
        }
        if (accumulators == null)
        {
            accumulators = new List<int>(32);
        }
        if (exchangers == null)
        {
            exchangers = new List<int>(32);
        }
        nodes.Clear();
        consumers.Clear();
        generators.Clear();
        accumulators.Clear();
        exchangers.Clear();
    }

    /// <summary>
    /// Frees every node and then sets all lists to null. Export, Import and Reset's Clear calls all
    /// dereference these lists, so Reset must run again before the network is used.
    /// </summary>
    public void Free()
    {
        if (nodes != null)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i] != null)
                {
                    nodes[i].Free();
                    nodes[i] = null;
                }
            }
            nodes.Clear();
            nodes = null;
        }
        if (consumers != null)
        {
            consumers.Clear();
            consumers = null;
        }
        if (generators != null)
        {
            generators.Clear();
            generators = null;
        }
        if (accumulators != null)
        {
            accumulators.Clear();
            accumulators = null;
        }
        if (exchangers != null)
        {
            exchangers.Clear();
            exchangers = null;
        }
    }

    public void Export(BinaryWriter w)
    {
        // This int is read and discarded by Import, so both sides must keep it.
        w.Write(0);

        w.Write(id);
        // All counts come before any element so Import knows how many items to read in each loop.
        // The energy fields and ratios are not written.
        w.Write(nodes.Count);
        w.Write(consumers.Count);
        w.Write(generators.Count);
        w.Write(accumulators.Count);
        w.Write(exchangers.Count);
        // Nodes are written in list order, and that position becomes the index Import stores in
        // _loading_tmp.
        for (int i = 0; i < nodes.Count; i++)
        {
            nodes[i].Export(w);
        }
        for (int i = 0; i < consumers.Count; i++)
        {
            w.Write(consumers[i]);
        }
        for (int i = 0; i < generators.Count; i++)
        {
            w.Write(generators[i]);
        }
        for (int i = 0; i < accumulators.Count; i++)
        {
            w.Write(accumulators[i]);
        }
        for (int i = 0; i < exchangers.Count; i++)
        {
            w.Write(exchangers[i]);
        }
    }

    public void Import(BinaryReader r)
    {
        r.ReadInt32();

        id = r.ReadInt32();
        int nodesCount = r.ReadInt32();
        int consumersCount = r.ReadInt32();
        int generatorsCount = r.ReadInt32();
        int acccumulatorsCount = r.ReadInt32();
        int exchangersCount = r.ReadInt32();

        if (_loading_tmp == null)
        {
            _loading_tmp = new Dictionary<int, int>();
        }
        _loading_tmp.Clear();
        // First pass: reads every node and maps its id to its index in nodes. If two nodes share
        // an id, the later index wins.
        for (int i = 0; i < nodesCount; i++)
        {
            PowerNetworkStructures.Node node = new PowerNetworkStructures.Node();
            node.Import(r);
            nodes.Add(node);
            _loading_tmp[node.id] = i;
        }
        // Second pass: resolves stored ids into Node references. It must wait for the first pass
        // because a link may point to a node read later. For example, if id 7 was the fourth node
        // read, it maps to index 3, and a connIdsForLoad entry of 7 adds nodes[3]. An id with no
        // match adds nothing and calls Assert.CannotBeReached.
        for (int i = 0; i < nodesCount; i++)
        {
            List<int> conns = nodes[i].connIdsForLoad;
            for (int j = 0; j < conns.Count; j++)
            {
                if (_loading_tmp.ContainsKey(conns[j]))
                {
                    nodes[i].conns.Add(nodes[_loading_tmp[conns[j]]]);
                }
                else Assert.CannotBeReached();
            }
            // The temporary id lists are only needed during loading, so they are dropped once
            // their links are resolved.
            nodes[i].connIdsForLoad.Clear();
            nodes[i].connIdsForLoad = null;

            List<int> lines = nodes[i].lineIdsForLoad;
            for (int j = 0; j < lines.Count; j++)
            {
                if (_loading_tmp.ContainsKey(lines[j]))
                {
                    nodes[i].lines.Add(nodes[_loading_tmp[lines[j]]]);
                }
                else Assert.CannotBeReached();
            }
            nodes[i].lineIdsForLoad.Clear();
            nodes[i].lineIdsForLoad = null;
        }
        _loading_tmp.Clear();

        // These id lists follow the nodes in the stream, in the same order Export wrote them.
        for (int i = 0; i < consumersCount; i++)
        {
            int n = r.ReadInt32();
            consumers.Add(n);
        }
        for (int i = 0; i < generatorsCount; i++)
        {
            int n = r.ReadInt32();
            generators.Add(n);
        }
        for (int i = 0; i < acccumulatorsCount; i++)
        {
            int n = r.ReadInt32();
            accumulators.Add(n);
        }
        for (int i = 0; i < exchangersCount; i++)
        {
            int n = r.ReadInt32();
            exchangers.Add(n);
        }
    }
}

namespace PowerNetworkStructures
{
    /// <summary>
    /// A vertex of the network graph, with a position, neighbour links in conns and lines, consumer
    /// ids and single genId, accCount and excId values.
    /// </summary>
    public class Node
    {
        public int id;
        public float x;
        public float y;
        public float z;
        public float connDistance2;
        public float coverRadius2;

        public List<Node> conns;
        public List<Node> lines;
        public List<int> connIdsForLoad;
        public List<int> lineIdsForLoad;

        public List<int> consumers;
        public int genId;
        public int accId;
        public int excId;

        public bool flag;

        /// <summary>
        /// The load-time id lists are not created here; Import creates them.
        /// </summary>
        public Node()
        {
            id = 0;
            conns = new List<Node>();
            lines = new List<Node>();
            consumers = new List<int>();
        }

        public Node(int _id)
        {
            id = _id;
            conns = new List<PowerNetworkStructures.Node>();
            lines = new List<PowerNetworkStructures.Node>();
            consumers = new List<int>();
        }

        /// <summary>
        /// Nulls every list, so the node cannot be exported or imported again without new lists.
        /// </summary>
        public void Free()
        {
            if (conns != null)
            {
                conns.Clear();
                conns = null;
            }
            if (consumers != null)
            {
                consumers.Clear();
                consumers = null;
            }
            if (lines != null)
            {
                lines.Clear();
                lines = null;
            }
            if (connIdsForLoad != null)
            {
                connIdsForLoad.Clear();
                connIdsForLoad = null;
            }
            if (lineIdsForLoad != null)
            {
                lineIdsForLoad.Clear();
                lineIdsForLoad = null;
            }
        }

        public void Export(BinaryWriter w)
        {
            w.Write(0);

            w.Write(id);
            w.Write(x);
            w.Write(y);
            w.Write(z);
            w.Write(connDistance2);
            w.Write(coverRadius2);
            w.Write(genId);
            w.Write(accId);
            w.Write(excId);

            // Neighbours are written as their ids rather than as nested nodes, so each node is
            // written only once. PowerNetwork.Import rebuilds the references from these ids.
            w.Write(conns.Count);
            w.Write(lines.Count);
            w.Write(consumers.Count);
            for (int i = 0; i < conns.Count; i++)
            {
                w.Write(conns[i].id);
            }
            for (int i = 0; i < lines.Count; i++)
            {
                w.Write(lines[i].id);
            }
            for (int i = 0; i < consumers.Count; i++)
            {
                w.Write(consumers[i]);
            }
        }

        /// <summary>
        /// Fills connIdsForLoad and lineIdsForLoad with neighbour ids instead of references. conns
        /// and lines stay empty until PowerNetwork.Import resolves them. Consumers are appended to
        /// the existing list, so a node imported twice keeps the earlier entries.
        /// </summary>
        public void Import(BinaryReader r)
        {
            r.ReadInt32();

            id = r.ReadInt32();
            x = r.ReadSingle();
            y = r.ReadSingle();
            z = r.ReadSingle();
            connDistance2 = r.ReadSingle();
            coverRadius2 = r.ReadSingle();
            genId = r.ReadInt32();
            accId = r.ReadInt32();
            excId = r.ReadInt32();

            int connCount = r.ReadInt32();
            int linesCount = 0;
            linesCount = r.ReadInt32();
            int consumerCount = r.ReadInt32();
            connIdsForLoad = new List<int>();
            lineIdsForLoad = new List<int>();
            for (int i = 0; i < connCount; i++)
            {
                int n = r.ReadInt32();
                connIdsForLoad.Add(n);
            }
            for (int i = 0; i < linesCount; i++)
            {
                int n = r.ReadInt32();
                lineIdsForLoad.Add(n);
            }
            for (int i = 0; i < consumerCount; i++)
            {
                int n = r.ReadInt32();
                consumers.Add(n);
            }
        }

        /// <summary>
        /// Returns the id alone, which is how a node shows up when printed.
        /// </summary>
        public override string ToString()
        {
            return id.ToString();
        }
    }
}
