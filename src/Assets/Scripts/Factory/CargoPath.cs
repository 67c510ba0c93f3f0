/*
 * Models one conveyor path as a byte-per-cell buffer in which each cargo occupies ten consecutive
 * cells carrying head, sign and rear markers plus its id, while the cargo objects themselves live
 * in a shared CargoContainer looked up by that id. Parallel arrays hold the world position and
 * rotation of every cell, and a chunk list splits the cells into runs that each advance a given
 * number of cells per Update call. Update slides cargo toward the high-index end and offers the
 * cargo in the last ten cells to outputPath at outputIndex, using updateLen to skip the packed
 * tail that cannot move. Editing methods grow, truncate, split, append, close into a loop and
 * reopen the path while keeping chunks and cargo markers consistent, and Export and Import write
 * and read the same field sequence.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class CargoPath
{
    /// <summary>
    /// PathCopy copies the source id into this path only while this id is 0, and Export writes 0 as
    /// the output id when there is no outputPath.
    /// </summary>
    public int id;                  // ID标识只用于加载时的辨识，否则ID起始为1代表非空

    /// <summary>
    /// Sign-cell index in outputPath where an outgoing cargo is placed; the methods that clear
    /// outputPath also reset this to -1.
    /// </summary>
    public int outputIndex = -1;    // 输出到目标路径上的位置

    public CargoContainer cargoContainer;  // 货物列表的引用

    /// <summary>
    /// Only the first bufferLength cells are meaningful; the array length equals capacity. Each of
    /// the four id bytes holds a base-100 digit plus one, so it lies in 1..100 and can never be
    /// mistaken for an empty cell or for the marker bytes 0xF6..0xFF.
    /// </summary>
    public byte[] buffer;          // 缓冲区，0代表无货物，其余为货物的头尾标志与编码
    /// <summary>
    /// Triples are kept in ascending begin order; after ArrangeChunk they tile [0, bufferLength)
    /// without gaps and no two neighbours share a speed. Update treats the speed as the number of
    /// cells cargo in that run may advance per call.
    /// </summary>
    public int[] chunks;           // 分块索引，每个分块3个整数：起始位、长度、速度
    /// <summary>
    /// pointPos and pointRot are parallel to buffer and reallocated together with it, so cell i
    /// always has a pose.
    /// </summary>
    public Vector3[] pointPos;     // 每个位置的坐标
    public Quaternion[] pointRot;  // 每个位置的旋转

    public CargoPath outputPath;   // 输出路径
    public int outputPathIdForImport;  // 装载时用的变量，用于辅助这个对象获得outputPath的引用

    public bool closed = false;    // 是否是闭合的环路

    /// <summary>
    /// Length of buffer, pointPos and pointRot; it grows by doubling when cells are appended.
    /// </summary>
    private int capacity = 0;         // 当前缓冲区容量
    private int bufferLength = 0;     // 当前路径长度
    private int chunkCapacity = 0;    // 当前chunks中容纳的chunk数量
    private int chunkCount = 0;       // 实际含有的chunk数量
    /// <summary>
    /// Exclusive upper bound of the cells Update still considers: cells at or above it are treated
    /// as a packed run that needs no work. Path edits set it to the new bufferLength, picks raise
    /// it to just past the removed cargo, and Update lowers it over the packed tail.
    /// </summary>
    private int updateLen = 0;        // 从这个位置开始进行更新

    public List<int> belts;         // 关联的传送带
    public List<int> inputPaths;    // 此货运线连接着的输入货运线

    public int modelBatchIndex;    // 批次索引
    public int modelIndex;         // 模型索引

    public const int kCargoLength = 10;     // 货物长度
    /// <summary>
    /// A cargo spans ten cells: head 0xF6 at offset 0, then 0xF7, 0xF8 and 0xF9, the sign 0xFA at
    /// offset 4, four id bytes at offsets 5 to 8 and the rear 0xFF at offset 9. Insert and pick
    /// methods take the sign index, so a cargo with sign s covers s-4 through s+5.
    /// </summary>
    public const int kCargoLeftMargin = 4;  // 货物标志左侧的格数
    public const int kCargoRightMargin = 5; // 货物标志右侧的格数

    public const byte kCargoHead = 0xF6;  // 货物头部标志
    public const byte kCargoRear = 0xFF;  // 货物尾部标志
    public const byte kCargoSign = 0xFA;  // 货物标志
    /// <summary>
    /// TryInsertCargo and TryInsertItem look back at most this many cells behind the insertion rear
    /// when gathering blanks.
    /// </summary>
    public const int kInsertSqueezeRange = 480;  // 插入货物的挤压范围限制

    /// <summary>
    /// PathClose appends this many extra cells that repeat the poses of the first cells, and
    /// PathOpen strips them again.
    /// </summary>
    public const int kBuckleBufferLength = 9; // 闭合处理时缓冲扣的长度

    /// <summary>
    /// Scratch triples used while rebuilding chunks; sized for 2 × chunkCapacity + 1 chunks because
    /// ArrangeChunk can interleave at most one filler before each chunk plus one after the last.
    /// </summary>
    private int[] _tmpchunks;
    private const int kInitialCap = 200;
    private const int kInitialChunkCap = 6;

    /// <summary>
    /// Starts with room for 200 cells and 6 chunks; both grow on demand.
    /// </summary>
    public CargoPath(CargoContainer _cargoContainer)
    {
        cargoContainer = _cargoContainer;
        SetCapacity(kInitialCap);
        SetChunkCapacity(kInitialChunkCap);
        belts = new List<int>(40);
        inputPaths = new List<int>(kCargoLength);
    }

    public int pathLength { get { return bufferLength; } } //  对外导出路径上“所有要被显示的模型”的数量就靠这个长度值

    /// <summary>
    /// Writes a leading zero int, then the header fields, the buffer bytes, chunkCount triples,
    /// seven floats per cell and the belt and input ids; Import reads exactly this sequence, so any
    /// change must be made to both.
    /// </summary>
    public void Export(BinaryWriter w)
    {
        w.Write(0);             // empty place for length (backwards conpatibility)
        w.Write(id);
        w.Write(capacity);
        w.Write(bufferLength);
        w.Write(chunkCapacity);
        w.Write(chunkCount);
        w.Write(updateLen);
        w.Write(closed);
        // The output is stored by id, not by reference; a missing output is written as id 0 with
        // index -1.
        w.Write(outputPath == null ? 0 : outputPath.id);
        w.Write(outputPath == null ? -1 : outputIndex);
        w.Write(belts.Count);
        w.Write(inputPaths.Count);
        w.Write(buffer, 0, bufferLength);

        for (int i = 0; i < chunkCount; i++)
        {
            w.Write(chunks[i * 3 + 0]);
            w.Write(chunks[i * 3 + 1]);
            w.Write(chunks[i * 3 + 2]);
        }

        for (int i = 0; i < bufferLength; i++)
        {
            w.Write(pointPos[i].x);
            w.Write(pointPos[i].y);
            w.Write(pointPos[i].z);
            w.Write(pointRot[i].x);
            w.Write(pointRot[i].y);
            w.Write(pointRot[i].z);
            w.Write(pointRot[i].w);
        }

        for (int i = 0; i < belts.Count; i++)
        {
            w.Write(belts[i]);
        }

        for (int i = 0; i < inputPaths.Count; i++)
        {
            w.Write(inputPaths[i]);
        }
    }

    /// <summary>
    /// Releases everything through Free, then rebuilds the arrays through SetCapacity and
    /// SetChunkCapacity before filling them. outputPath is left null by Free's Clear, and only the
    /// saved id is kept in outputPathIdForImport.
    /// </summary>
    public void Import(BinaryReader r)
    {
        Free();

        int len = r.ReadInt32();
        id = r.ReadInt32();
        // After Free the buffer is null, so SetCapacity allocates fresh arrays without copying;
        // the saved capacity must cover the saved bufferLength for the reads below.
        SetCapacity(r.ReadInt32());
        bufferLength = r.ReadInt32();
        // chunks is filled directly below, so the saved chunk capacity must cover chunkCount.
        SetChunkCapacity(r.ReadInt32());
        chunkCount = r.ReadInt32();
        updateLen = r.ReadInt32();
        closed = r.ReadBoolean();
        outputPathIdForImport = r.ReadInt32();
        outputIndex = r.ReadInt32();
        int beltCount = r.ReadInt32();
        int inputPathCount = r.ReadInt32();
        r.BaseStream.Read(buffer, 0, bufferLength);

        for (int i = 0; i < chunkCount; i++)
        {
            chunks[i * 3 + 0] = r.ReadInt32();
            chunks[i * 3 + 1] = r.ReadInt32();
            chunks[i * 3 + 2] = r.ReadInt32();
        }

        for (int i = 0; i < bufferLength; i++)
        {
            pointPos[i].x = r.ReadSingle();
            pointPos[i].y = r.ReadSingle();
            pointPos[i].z = r.ReadSingle();
            pointRot[i].x = r.ReadSingle();
            pointRot[i].y = r.ReadSingle();
            pointRot[i].z = r.ReadSingle();
            pointRot[i].w = r.ReadSingle();
        }

        // Free set both lists to null, so new ones are built here.
        belts = new List<int>();
        for (int i = 0; i < beltCount; i++)
        {
            belts.Add(r.ReadInt32());
        }

        inputPaths = new List<int>();
        for (int i = 0; i < inputPathCount; i++)
        {
            inputPaths.Add(r.ReadInt32());
        }
    }

    /// <summary>
    /// Allocates new buffer, pointPos and pointRot of newCap and copies the first min(newCap, old
    /// capacity) cells; when growing, the new cells start zeroed.
    /// </summary>
    public void SetCapacity(int newCap)
    {
        byte[] newBuf = new byte[newCap];
        Vector3[] newPointPos = new Vector3[newCap];
        Quaternion[] newPointRot = new Quaternion[newCap];

        int copyLength = (newCap < capacity) ? newCap : capacity;
        byte[] oldBuf = buffer;
        Vector3[] oldPointPos = pointPos;
        Quaternion[] oldPointRot = pointRot;
        buffer = newBuf;
        pointPos = newPointPos;
        pointRot = newPointRot;
        // oldBuf is null on the first call from the constructor and after Free, so nothing is
        // copied then.
        if (oldBuf != null && copyLength > 0)
        {
            System.Array.Copy(oldBuf, buffer, copyLength);
            System.Array.Copy(oldPointPos, pointPos, copyLength);
            System.Array.Copy(oldPointRot, pointRot, copyLength);
        }

        capacity = newCap;
    }

    /// <summary>
    /// Reallocates chunks for newCap triples and _tmpchunks for 2 × newCap + 1 triples, copying the
    /// old contents of both.
    /// </summary>
    public void SetChunkCapacity(int newCap)
    {
        int[] newChunks = new int[newCap * 3];
        int[] newTmpChunks = new int[(newCap * 2 + 1) * 3];

        int copyLength = (newCap < chunkCapacity) ? newCap : chunkCapacity;
        int[] oldChunks = chunks;
        int[] oldTmpChunks = _tmpchunks;
        chunks = newChunks;
        _tmpchunks = newTmpChunks;
        if (oldChunks != null && chunkCapacity > 0)
        {
            System.Array.Copy(oldChunks, chunks, copyLength * 3);
            // The scratch array is copied too because ArrangeChunk calls this while its second
            // loop is still reading staged entries from _tmpchunks; when growing, copyLength × 6 +
            // 3 ints is exactly the old scratch size.
            System.Array.Copy(oldTmpChunks, _tmpchunks, copyLength * 6 + 3);
        }

        chunkCapacity = newCap;
    }
    
    /// <summary>
    /// Rebuilds chunks into a gap-free, merged list: the first pass copies the sorted chunks into
    /// _tmpchunks and inserts speed-1 fillers for uncovered cells, the second writes them back
    /// while joining neighbours of equal speed and dropping empty ones. For bufferLength 15 and
    /// chunks (0,5,1),(8,4,1) the first pass gives (0,5,1),(5,3,1),(8,4,1),(12,3,1) and the second
    /// merges them into the single chunk (0,15,1).
    /// </summary>
    private void ArrangeChunk()
    {
        int incPos = 0;
        int tmpIndex = 0;
        for (int i = 0; i < chunkCount; i++)
        {
            int begin = chunks[i * 3 + 0];
            int length = chunks[i * 3 + 1];
            int speed = chunks[i * 3 + 2];
            // A gap between the previous chunk's end and this begin becomes a filler chunk of
            // speed 1.
            if (begin > incPos)
            {
                _tmpchunks[tmpIndex * 3 + 0] = incPos;
                _tmpchunks[tmpIndex * 3 + 1] = begin - incPos;
                _tmpchunks[tmpIndex * 3 + 2] = 1;  // inserted empty chunk
                tmpIndex++;
            }
            _tmpchunks[tmpIndex * 3 + 0] = begin;
            _tmpchunks[tmpIndex * 3 + 1] = length;
            _tmpchunks[tmpIndex * 3 + 2] = speed;
            tmpIndex++;
            incPos = begin + length;
        }
        // Cells after the last chunk up to bufferLength also get a speed-1 filler, so the result
        // always reaches the path end.
        if (incPos < bufferLength)
        {
            _tmpchunks[tmpIndex * 3 + 0] = incPos;
            _tmpchunks[tmpIndex * 3 + 1] = bufferLength - incPos;
            _tmpchunks[tmpIndex * 3 + 2] = 1;  // inserted empty chunk
            tmpIndex++;
        }

        chunkCount = 0;
        int oldBegin = 0;
        int oldLength = 0;
        int oldSpeed = 1;
        for (int i = 0; i < tmpIndex; i++)
        {
            int begin = _tmpchunks[i * 3 + 0];
            int length = _tmpchunks[i * 3 + 1];
            int speed = _tmpchunks[i * 3 + 2];

            if (length == 0)
            {
                continue;
            }

            // A pending run is flushed when the speed changes; otherwise the next chunk only
            // extends its length, which is valid because the first pass made every staged chunk
            // start where the previous one ended.
            if (oldLength > 0)
            {
                if (oldSpeed != speed)
                {
                    chunks[chunkCount * 3 + 0] = oldBegin;
                    chunks[chunkCount * 3 + 1] = oldLength;
                    chunks[chunkCount * 3 + 2] = oldSpeed;
                    chunkCount++;
                    // Capacity is doubled as soon as it is full so the next write, including the
                    // final flush, always has a slot.
                    if (chunkCount == chunkCapacity)
                    {
                        SetChunkCapacity(chunkCapacity * 2);
                    }
                    oldLength = 0;
                }
                else
                {
                    oldLength += length;
                }
            }

            if (oldLength == 0)
            {
                oldBegin = begin;
                oldLength = length;
                oldSpeed = speed;
            }
        }

        if (oldLength > 0)
        {
            chunks[chunkCount * 3 + 0] = oldBegin;
            chunks[chunkCount * 3 + 1] = oldLength;
            chunks[chunkCount * 3 + 2] = oldSpeed;
            chunkCount++;
            if (chunkCount == chunkCapacity)
            {
                SetChunkCapacity(chunkCapacity * 2);
            }
            oldLength = 0;
        }
    }

    /// <summary>
    /// Places a chunk over [begin, begin+length) and cuts whatever it overlaps: chunks wholly
    /// before begin are kept, a chunk crossing begin keeps its prefix, chunks crossing the end keep
    /// their suffix, and later chunks are kept. For (0,20,1) and InsertChunk(5,5,3) the staged list
    /// is (0,5,1),(5,5,3),(10,10,1); ArrangeChunk then fills gaps and merges.
    /// </summary>
    public void InsertChunk(int begin, int length, int speed)
    {
        // One chunk can be split into a prefix and a suffix around the new one, so up to two extra
        // slots are needed.
        if (chunkCount + 2 >= chunkCapacity)
        {
            SetChunkCapacity(chunkCapacity * 2 + 2);
        }

        int tmpIndex = 0;
        for (int i = 0; i < chunkCount; i++)
        {
            int oldBegin = chunks[i * 3 + 0];
            int oldLength = chunks[i * 3 + 1];
            int oldSpeed = chunks[i * 3 + 2];

            if (oldBegin >= begin)
            {
                break;
            }

            if (begin < oldBegin + oldLength)
            {
                _tmpchunks[tmpIndex * 3 + 0] = oldBegin;
                _tmpchunks[tmpIndex * 3 + 1] = begin - oldBegin;
                _tmpchunks[tmpIndex * 3 + 2] = oldSpeed;
                tmpIndex++;
                break;
            }

            _tmpchunks[tmpIndex * 3 + 0] = oldBegin;
            _tmpchunks[tmpIndex * 3 + 1] = oldLength;
            _tmpchunks[tmpIndex * 3 + 2] = oldSpeed;
            tmpIndex++;
        }

        _tmpchunks[tmpIndex * 3 + 0] = begin;
        _tmpchunks[tmpIndex * 3 + 1] = length;
        _tmpchunks[tmpIndex * 3 + 2] = speed;
        tmpIndex++;

        int end = begin + length;

        // The second pass walks all chunks again from the start and keeps only the parts ending
        // after end, so a chunk covering the whole new range contributes its prefix in the first
        // pass and its suffix here.
        for (int i = 0; i < chunkCount; i++)
        {
            int oldBegin = chunks[i * 3 + 0];
            int oldLength = chunks[i * 3 + 1];
            int oldSpeed = chunks[i * 3 + 2];
            int oldEnd = oldBegin + oldLength;

            if (oldEnd <= end)
            {
                continue;
            }

            if (oldBegin < end)
            {
                _tmpchunks[tmpIndex * 3 + 0] = end;
                _tmpchunks[tmpIndex * 3 + 1] = oldEnd - end;
                _tmpchunks[tmpIndex * 3 + 2] = oldSpeed;
                tmpIndex++;
            }
            else
            {
                _tmpchunks[tmpIndex * 3 + 0] = oldBegin;
                _tmpchunks[tmpIndex * 3 + 1] = oldLength;
                _tmpchunks[tmpIndex * 3 + 2] = oldSpeed;
                tmpIndex++;
            }
        }
        // Writing back relies on the staged count fitting in chunks, which the growth check at the
        // top provides.
        System.Array.Copy(_tmpchunks, chunks, tmpIndex * 3);
        chunkCount = tmpIndex;

        ArrangeChunk();
    }

    /// <summary>
    /// Appends length empty cells with the given speed, taking poses from posAdd (offset by
    /// posOffset) and rotAdd, both of which must hold at least length entries. Refused on a closed
    /// path; a non-positive length does nothing. Any output link is dropped, so it must be set
    /// again after extending.
    /// </summary>
    public void AddBuffer(int length, int speed, Vector3[] posAdd, Quaternion[] rotAdd, Vector3 posOffset)
    {
        if (closed)
        {
            Assert.False(closed, "货运线已闭合，无法执行此操作");
            return;
        }

        if (length <= 0) return;

        // Doubling repeats until the new cells fit, e.g. capacity 200, bufferLength 190 and length
        // 30 grow it to 400.
        while (bufferLength + length > capacity)
        {
            SetCapacity(capacity * 2);
        }

        int oldLength = bufferLength;
        bufferLength += length;
        // The appended cells are explicitly emptied so bytes left past the old length do not
        // appear as cargo.
        System.Array.Clear(buffer, oldLength, length);

        InsertChunk(oldLength, length, speed);

        for (int i = 0; i < length; i++)
        {
            pointPos[oldLength + i] = posAdd[i] + posOffset;
        }

        System.Array.Copy(rotAdd, 0, pointRot, oldLength, length);
        // The whole path, including the new cells, is marked for the next Update pass.
        updateLen = bufferLength;

        // 清除输出目标
        outputPath = null;
        outputIndex = -1;
    }

    /// <summary>
    /// Shortens the path to targetLen cells, releasing from the container every cargo that overlaps
    /// the removed part, trimming or dropping chunks past the new end and dropping the output link.
    /// Refused on a closed path; a targetLen not below bufferLength changes nothing.
    /// </summary>
    public void TruncBuffer(int targetLen)
    {
        if (closed)
        {
            Assert.False(closed, "货运线已闭合，无法执行此操作");
            return;
        }

        if (targetLen >= bufferLength)
        {
            return;
        }

        // 去掉被截断部分的货物
        RemoveCargosInSegment(targetLen, 0);

        // Passing 0 as the end above means up to the current last cell, and the segment is widened
        // back to the head of a cargo crossing targetLen, so such a cargo is released and erased
        // whole.
        bufferLength = targetLen;
        updateLen = targetLen;

        // Chunks stay sorted, so counting until the first one that begins at or after the new
        // length keeps exactly those still inside; one crossing the new end is clipped to end at
        // bufferLength.
        int chunkIndicesAfterTruncated = 0;
        for (int i = 0; i < chunkCount; i++)
        {
            int begin = chunks[i * 3];
            int length = chunks[i * 3 + 1];

            if (begin < bufferLength)
            {
                chunkIndicesAfterTruncated++;

                // 当分块超出截断后的长度时，修正分块的长度
                if (begin + length > bufferLength)
                {
                    chunks[i * 3 + 1] = bufferLength - begin;
                }
            }
            else
            {
                break;
            }
        }
        chunkCount = chunkIndicesAfterTruncated;

        // 修正货物头尾的标志
        if (bufferLength > 0)
        {
            // If the new last cell holds anything but empty or a rear marker, a cargo is cut in
            // half; its cells are cleared back to and including its head.
            byte lastFlag = buffer[bufferLength - 1];
            if (lastFlag != 0 && lastFlag != 0xff)
            {
                for (int i = bufferLength - 1; i >= 0; i--)
                {
                    byte toClearFlag = buffer[i];
                    buffer[i] = 0;
                    if (toClearFlag == 0xf6) break;
                }
            }
        }

        // 断开输出目标
        outputPath = null;
        outputIndex = -1;
    }

    // 将 other 的内容追加到本路径末尾，并清除 other 的缓冲区
    public void PathConcat(CargoPath other)
    {
        // When other is this path the call closes it into a loop instead. Otherwise other's cells,
        // poses and chunks are placed after the current end, other's buffer is emptied while its
        // bufferLength is left as it was, and this path takes over other's output link.
        if (closed)
        {
            Assert.False(closed, "货运线已闭合，无法执行此操作");
            return;
        }
        if (other == this)
        {
            // 闭合操作，将末尾连接至开始
            PathClose();
            return;
        }

        int addLength = other.bufferLength;
        if (addLength > 0)
        {
            while (bufferLength + addLength > capacity)
            {
                SetCapacity(capacity * 2);
            }
            bufferLength += addLength;

            System.Array.Copy(other.buffer, 0, buffer, bufferLength - addLength, addLength);
            System.Array.Clear(other.buffer, 0, addLength);

            while (chunkCount + other.chunkCount + 2 > chunkCapacity)
            {
                SetChunkCapacity(chunkCapacity * 2);
            }

            chunkCount += other.chunkCount;
            for (int i = 0; i < other.chunkCount; i++)
            {
                int index = (chunkCount - other.chunkCount + i);
                // Chunk begins are shifted by the old length: with 100 cells here, other's chunk
                // (0,40,2) becomes (100,40,2).
                chunks[index * 3 + 0] = other.chunks[i * 3 + 0] + bufferLength - addLength;
                chunks[index * 3 + 1] = other.chunks[i * 3 + 1];
                chunks[index * 3 + 2] = other.chunks[i * 3 + 2];
            }

            // 排列chunk，使剩余chunk尽可能合并
            ArrangeChunk();

            System.Array.Copy(other.pointPos, 0, pointPos, bufferLength - addLength, addLength);
            System.Array.Copy(other.pointRot, 0, pointRot, bufferLength - addLength, addLength);
        }

        updateLen = bufferLength;

        // The appended cells end where other ended, so other's output target and index carry over.
        outputPath = other.outputPath;
        outputIndex = other.outputIndex;
    }

    /// <summary>
    /// Turns this path into the part of srcPath from srcBegin to its end: this path is cleared, a
    /// cargo straddling srcBegin is released and erased, the tail's cells and poses are copied to
    /// index 0, the source buffer cells are emptied, and the source chunks are shifted down by
    /// srcBegin. srcPath's bufferLength is not changed here. Refused when srcPath is closed.
    /// </summary>
    public void PathCopy(CargoPath srcPath, int srcBegin)
    {
        if (srcPath.closed)
        {
            Assert.False(srcPath.closed, "复制源已闭合，无法执行此操作");
            return;
        }

        // Clear also empties this path's belts and inputPaths and zeroes every array, so nothing
        // from an earlier use survives.
        Clear();

        int length = srcPath.bufferLength - srcBegin;
        if (length > 0)
        {
            while (length > capacity)
            {
                SetCapacity(capacity * 2);
            }
            bufferLength = length;

            // Done before copying so no half cargo ends up on either side of the split.
            srcPath.RemoveCargoAcrossIndex(srcBegin);

            System.Array.Copy(srcPath.buffer, srcBegin, buffer, 0, length);
            System.Array.Copy(srcPath.pointPos, srcBegin, pointPos, 0, length);
            System.Array.Copy(srcPath.pointRot, srcBegin, pointRot, 0, length);
            System.Array.Clear(srcPath.buffer, srcBegin, length);

            if (chunkCapacity < srcPath.chunkCapacity)
            {
                SetChunkCapacity(srcPath.chunkCapacity);
            }

            // Chunks ending at or before srcBegin are skipped and one crossing it is clipped to
            // start at 0; with srcBegin 60, (50,30,2) gets begin -10 and end 20 and becomes
            // (0,20,2).
            for (int i = 0; i < srcPath.chunkCount; i++)
            {
                int begin = srcPath.chunks[i * 3 + 0] - srcBegin;
                int chkLength = srcPath.chunks[i * 3 + 1];
                int speed = srcPath.chunks[i * 3 + 2];
                int chkEnd = begin + chkLength;

                if (chkEnd <= 0)
                {
                    continue;
                }

                if (begin < 0)
                {
                    begin = 0;
                    chkLength = chkEnd;
                }

                chunks[chunkCount * 3 + 0] = begin;
                chunks[chunkCount * 3 + 1] = chkLength;
                chunks[chunkCount * 3 + 2] = speed;
                chunkCount++;
            }

            // 排列chunk，使剩余chunk尽可能合并
            ArrangeChunk();
        }

        // An existing non-zero id is kept; a fresh path takes the source's id.
        if (id == 0) id = srcPath.id;
        outputPath = srcPath.outputPath;
        outputIndex = srcPath.outputIndex;
        updateLen = bufferLength;
    }

    /// <summary>
    /// Turns the path into a loop: appends a buckle of kBuckleBufferLength cells that reuse the
    /// poses of the first cells, registers the path as its own input and output, and sets closed.
    /// Needs at least kCargoLength cells and an open path; otherwise it logs or asserts and returns
    /// unchanged.
    /// </summary>
    public void PathClose()
    {
        if (closed)
        {
            Assert.False(closed, "货运线已经为闭合，断言失败");
            return;
        }

        if (bufferLength < kCargoLength)
        {
            Debug.LogError("货运线太短（或为空），无法闭合");
            return;
        }

        // pointPos and pointRot are passed as the pose source, so cells 0..8 are repeated at the
        // end; if AddBuffer grows the arrays it still reads the old arrays, which hold the same
        // first cells. The buckle takes the first chunk's speed, or 1 with no chunks. AddBuffer
        // must run before closed is set because it refuses closed paths.
        AddBuffer(kBuckleBufferLength, chunkCount > 0 ? chunks[2] : 1, pointPos, pointRot, Vector3.zero);

        // 把自身设置为自身的输入路径
        AddRelatedInputPath(id);
        
        Assert.Null(outputPath, "货运线闭合前 outputPath 应该已经被其他逻辑处理为空");
        outputPath = this;
        // Index 4 is the sign of a cargo whose head is cell 0, so a cargo leaving the rear
        // re-enters at the start of the loop.
        outputIndex = kCargoLength - 6;
        
        closed = true;
        updateLen = bufferLength;
    }

    /// <summary>
    /// Cuts a closed loop at openIdx and makes that cell the new first cell: the buckle cells are
    /// dropped, the cargo across the cut is released, and the cell, pose and chunk arrays are
    /// rotated left by openIdx.
    /// </summary>
    public void PathOpen(int openIdx)
    {
        if (!closed)
        {
            Assert.True(closed, "货运线不为闭合状态，断言失败");
            return;
        }

        // pe is the loop length without the buckle; openIdx is wrapped once in each direction, so
        // with pe 100, -5 becomes 95 and 130 becomes 30, while 250 still fails and logs an error.
        int pe = bufferLength - kBuckleBufferLength;
        if (openIdx < 0) openIdx += pe;
        if (openIdx >= pe) openIdx -= pe;
        if (openIdx < 0 || openIdx >= pe)
        {
            Debug.LogError("切断的位置错误");
            return;
        }
        Assert.True(this == outputPath);

        // closed is cleared first because TruncBuffer below refuses closed paths; the self-output
        // and self-input links are dropped next.
        closed = false;
        UnsetOutput();
        RemoveRelatedInputPath(id);

        RemoveCargoAcrossIndex(openIdx);
        // Removes the buckle cells, releasing any cargo reaching into them.
        TruncBuffer(bufferLength - kBuckleBufferLength);

        // With openIdx 0 the loop already starts at the cut and no rotation is needed.
        if (openIdx > 0)
        {
            // The old arrays are kept as copy sources while fresh arrays of the same capacity take
            // the rotated layout: cells [openIdx, pe) move to the front and cells [0, openIdx)
            // follow.
            byte[] oldBuf = buffer;
            Vector3[] oldPointPos = pointPos;
            Quaternion[] oldPointRot = pointRot;
            buffer = new byte[capacity];
            pointPos = new Vector3[capacity];
            pointRot = new Quaternion[capacity];

            // Rotating can split one chunk into two, so one extra slot is ensured.
            if (chunkCount + 1 >= chunkCapacity)
            {
                SetChunkCapacity(chunkCapacity * 2);
            }

            // 调整顺序
            System.Array.Copy(oldBuf, openIdx, buffer, 0, pe - openIdx);
            System.Array.Copy(oldBuf, 0, buffer, pe - openIdx, openIdx);
            System.Array.Copy(oldPointPos, openIdx, pointPos, 0, pe - openIdx);
            System.Array.Copy(oldPointPos, 0, pointPos, pe - openIdx, openIdx);
            System.Array.Copy(oldPointRot, openIdx, pointRot, 0, pe - openIdx);
            System.Array.Copy(oldPointRot, 0, pointRot, pe - openIdx, openIdx);

            // 调整 ChunkLength
            System.Array.Clear(_tmpchunks, 0, _tmpchunks.Length);
            // chunks are moved to scratch and cleared, then rebuilt with begins shifted by
            // -openIdx and wrapped by +pe.
            System.Array.Copy(chunks, 0, _tmpchunks, 0, chunkCount * 3);
            System.Array.Clear(chunks, 0, chunks.Length);

            int newChunkIndex = 0;
            int startConnectChkIdx = -1;
            for (int i = 0; i < chunkCount; i++)
            {
                int oldBegin = _tmpchunks[i * 3 + 0];
                int oldLength = _tmpchunks[i * 3 + 1];
                int oldSpeed = _tmpchunks[i * 3 + 2];

                oldBegin -= openIdx;
                int oldEnd = oldBegin + oldLength;

                // A chunk spanning the cut is split in two. With pe 100 and openIdx 30, (0,50,1)
                // gets begin -30 and end 20 and becomes (70,30,1) plus (0,20,1);
                // startConnectChkIdx records the index of the piece starting at 0.
                if (oldBegin < 0 && oldEnd > 0)
                {
                    chunks[newChunkIndex * 3 + 0] = oldBegin + pe;
                    chunks[newChunkIndex * 3 + 1] = -oldBegin;
                    chunks[newChunkIndex * 3 + 2] = oldSpeed;
                    newChunkIndex++;
                    startConnectChkIdx = newChunkIndex;
                    chunks[newChunkIndex * 3 + 0] = 0;
                    chunks[newChunkIndex * 3 + 1] = oldEnd;
                    chunks[newChunkIndex * 3 + 2] = oldSpeed;
                    newChunkIndex++;
                }
                else
                {
                    // Chunks before the cut wrap to the end; when no chunk spanned the cut, the
                    // first chunk at or after it marks the new start.
                    if (oldBegin < 0) oldBegin += pe;
                    else if (startConnectChkIdx == -1) startConnectChkIdx = newChunkIndex;
                    chunks[newChunkIndex * 3 + 0] = oldBegin;
                    chunks[newChunkIndex * 3 + 1] = oldLength;
                    chunks[newChunkIndex * 3 + 2] = oldSpeed;
                    newChunkIndex++;
                }
            }
            chunkCount = newChunkIndex;
            Assert.True(startConnectChkIdx >= 0);
            System.Array.Clear(_tmpchunks, 0, _tmpchunks.Length);

            // 把从新起点开始的分块移到前面
            if (startConnectChkIdx > 0)
            {
                // The chunk list is rotated so the chunk beginning at cell 0 comes first; in the
                // example, (70,30,1),(0,20,1),(20,50,2) becomes (0,20,1),(20,50,2),(70,30,1),
                // restoring the sorted order ArrangeChunk expects.
                System.Array.Copy(chunks, 0, _tmpchunks, 0, chunkCount * 3);
                System.Array.Clear(chunks, 0, chunks.Length);
                System.Array.Copy(_tmpchunks, startConnectChkIdx * 3, chunks, 0, (chunkCount - startConnectChkIdx) * 3);
                System.Array.Copy(_tmpchunks, 0, chunks, (chunkCount - startConnectChkIdx) * 3, startConnectChkIdx * 3);
                System.Array.Clear(_tmpchunks, 0, _tmpchunks.Length);
            }

            ArrangeChunk();
        }
    }

    /// <summary>
    /// Belt ids are kept without duplicates; RemoveRelatedBelt removes one occurrence.
    /// </summary>
    public void AddRelatedBelt(int beltId)
    {
        if (!belts.Contains(beltId))
            belts.Add(beltId);
    }

    public void RemoveRelatedBelt(int beltId)
    {
        belts.Remove(beltId);
    }

    /// <summary>
    /// Input path ids are kept without duplicates; PathClose adds the path's own id and PathOpen
    /// removes it.
    /// </summary>
    public void AddRelatedInputPath(int pathId)
    {
        if (!inputPaths.Contains(pathId))
            inputPaths.Add(pathId);
    }

    public void RemoveRelatedInputPath(int pathId)
    {
        inputPaths.Remove(pathId);
    }

    /// <summary>
    /// A null path or negative index clears the link, so this method never leaves outputPath and
    /// outputIndex half set.
    /// </summary>
    public void SetOutput(CargoPath _outputPath, int _outputIndex)
    {
        if (_outputPath == null || _outputIndex < 0)
        {
            outputPath = null;
            outputIndex = -1;
        }
        else
        {
            outputPath = _outputPath;
            outputIndex = _outputIndex;
        }
    }

    public void UnsetOutput()
    {
        outputPath = null;
        outputIndex = -1;
    }

    /// <summary>
    /// Empties the path while keeping the allocated arrays and their capacities; id is left
    /// unchanged.
    /// </summary>
    public void Clear()
    {
        bufferLength = 0;
        updateLen = 0;
        chunkCount = 0;
        closed = false;

        System.Array.Clear(buffer, 0, buffer.Length);
        System.Array.Clear(chunks, 0, chunks.Length);
        System.Array.Clear(pointPos, 0, pointPos.Length);
        System.Array.Clear(pointRot, 0, pointRot.Length);

        outputPath = null;
        outputIndex = -1;

        if (belts != null)
            belts.Clear();
        if (inputPaths != null)
            inputPaths.Clear();
    }

    /// <summary>
    /// Clears, then sets every array and list to null; Import reallocates them right after calling
    /// this.
    /// </summary>
    public void Free()
    {
        Clear();

        buffer = null;
        chunks = null;
        pointPos = null;
        pointRot = null;
        _tmpchunks = null;
        belts = null;
        inputPaths = null;
    }

    /// <summary>
    /// Places a known cargoId with its sign at index, returning false when it does not fit. The
    /// target may first slide forward so its rear sits right behind a cargo one to four cells
    /// ahead; then it is written directly if ten blanks lie contiguous behind the rear, or, if ten
    /// blanks exist within kInsertSqueezeRange cells counting gaps between other cargos, those
    /// cargos are pulled backward to gather the space. Update uses it to pass cargo to an open
    /// path's output.
    /// </summary>
    public bool TryInsertCargo(int index, int cargoId)
    {
        // *****　边界判断　*****
        if (index < kCargoLeftMargin || index + kCargoRightMargin >= bufferLength) return false;

        // *****　延迟到更靠前的货物　*****
        int insertedIdxCal = index + kCargoRightMargin;
        // Fails here only when both the rear cell and the cell before it are occupied.
        if (buffer[insertedIdxCal] != 0 && buffer[insertedIdxCal - 1] != 0) return false;  // 只指向左侧半格也不能插入
        // Snaps forward to the nearest occupied cell within four cells ahead: with index 20 the
        // rear is 25, and if cell 28 is occupied index becomes 22 so the new rear lands at 27,
        // touching that cargo.
        for (int i = insertedIdxCal + 1; i < insertedIdxCal + 5 && i < bufferLength; i++)
        {
            if (buffer[i] != 0)
            {
                index = i - 1 - kCargoRightMargin;
                break;
            }
        }

        // *****　直接插入　*****
        int mancalaIdx = index + kCargoRightMargin;
        int tmpBufLength_BlankToLeft = 0;
        int tmpBufLength_BlankToRight = 0;
        bool foundNotBlank = false;
        bool canSqueezeLoop = false;   // 找到足以挤得下的情况
        // Walks back from the rear counting all blanks (BlankToRight) and the blanks before the
        // first occupied cell (BlankToLeft); an occupied rear cell ends the attempt at once.
        for (int loopIdx = mancalaIdx;
            loopIdx >= mancalaIdx - kInsertSqueezeRange && loopIdx >= 0;
            loopIdx--)
        {
            if (buffer[loopIdx] == 0)
            {
                tmpBufLength_BlankToRight++;
                if (!foundNotBlank)
                    tmpBufLength_BlankToLeft++;
            }
            else
            {
                foundNotBlank = true;
                if (tmpBufLength_BlankToLeft < 1) return false;
            }

            // Ten contiguous blanks ending at the rear means the cargo fits with no moves; ten
            // blanks in total means it fits after squeezing.
            if (tmpBufLength_BlankToLeft == kCargoLength)
            {
                InsertCargoDirect(index, cargoId);
                return true;
            }
            else if (tmpBufLength_BlankToRight == kCargoLength)
            {
                canSqueezeLoop = true;
                break;
            }
        }

        // *****　挤压　*****
        if (canSqueezeLoop)
        {
            // shift is how many blanks must still be brought forward, and squeezeInLeft is the
            // first cell of the blank run ending at the rear. Example: rear 30, blanks 26..30, a
            // cargo at 16..25 and blanks 11..15 give shift 5 and squeezeInLeft 26; the head at 16
            // has five blanks behind it, so cells 16..25 move to 11..20, shift reaches 0, and the
            // new cargo is written over 21..30.
            int shift = tmpBufLength_BlankToRight - tmpBufLength_BlankToLeft;
            int squeezeInLeft = mancalaIdx - tmpBufLength_BlankToLeft + 1;
            for (int headIdx = index - kCargoLeftMargin;
                headIdx >= mancalaIdx - kInsertSqueezeRange && headIdx >= 0;
                headIdx--)
            {
                if (buffer[headIdx] == 0xf6)
                {
                    int bufBlank = 0;
                    for (int searchMove = headIdx - 1;
                                searchMove >= mancalaIdx - kInsertSqueezeRange && searchMove >= 0 && bufBlank < shift;
                                searchMove--)
                    {
                        if (buffer[searchMove] == 0) bufBlank++;
                        else break;
                    }
                    if (bufBlank > 0)
                    {
                        // Moving cells [headIdx, squeezeInLeft) back leaves stale copies just
                        // before squeezeInLeft; they lie inside the cells the new cargo overwrites
                        // once shift is 0.
                        System.Array.Copy(buffer, headIdx, buffer, headIdx - bufBlank, squeezeInLeft - headIdx);
                        shift -= bufBlank; squeezeInLeft -= bufBlank;
                        headIdx -= bufBlank;
                    }
                }
            }

            // If the gathered blanks fall short, the method asserts and returns false.
            if (shift == 0)
            {
                InsertCargoDirect(index, cargoId);
                return true;
            }
            else
            {
                Assert.CannotBeReached("断言失败：插入货物逻辑有误");
            }
        }

        return false;
    }

    /// <summary>
    /// Same placement rules as TryInsertCargo, but for an item id: the rear cell itself must be
    /// empty, and a new cargo is allocated from the container only once a fitting spot has been
    /// found, so a failed attempt allocates nothing.
    /// </summary>
    public bool TryInsertItem(int index, int itemId)
    {
        if (index < kCargoLeftMargin || index + kCargoRightMargin >= bufferLength) return false;
        int insertedIdxCal = index + kCargoRightMargin;
        if (buffer[insertedIdxCal] != 0) return false;  // 只指向半格不能插入

        // *****　延迟到更靠前的货物　*****
        for (int i = insertedIdxCal + 1; i < insertedIdxCal + 5 && i < bufferLength; i++)
        {
            if (buffer[i] != 0)
            {
                index = i - 1 - kCargoRightMargin;
                break;
            }
        }

        // *****　直接插入　*****
        int mancalaIdx = index + kCargoRightMargin;
        int tmpBufLength_BlankToLeft = 0;
        int tmpBufLength_BlankToRight = 0;
        bool foundNotBlank = false;
        bool canSqueezeLoop = false;   // 找到足以挤得下的情况
        for (int loopIdx = mancalaIdx;
            loopIdx >= mancalaIdx - kInsertSqueezeRange && loopIdx >= 0;
            loopIdx--)
        {
            if (buffer[loopIdx] == 0)
            {
                tmpBufLength_BlankToRight++;
                if (!foundNotBlank)
                    tmpBufLength_BlankToLeft++;
            }
            else
            {
                foundNotBlank = true;
                if (tmpBufLength_BlankToLeft < 1) return false;
            }

            if (tmpBufLength_BlankToLeft == kCargoLength)
            {
                InsertItemDirect(index, itemId);
                return true;
            }
            else if (tmpBufLength_BlankToRight == kCargoLength)
            {
                canSqueezeLoop = true;
                break;
            }
        }

        // *****　挤压　*****
        if (canSqueezeLoop)
        {
            int shift = tmpBufLength_BlankToRight - tmpBufLength_BlankToLeft;
            int squeezeInLeft = mancalaIdx - tmpBufLength_BlankToLeft + 1;
            for (int headIdx = index - kCargoLeftMargin;
                headIdx >= mancalaIdx - kInsertSqueezeRange && headIdx >= 0;
                headIdx--)
            {
                if (buffer[headIdx] == 0xf6)
                {
                    int bufBlank = 0;
                    for (int searchMove = headIdx - 1;
                                searchMove >= mancalaIdx - kInsertSqueezeRange && searchMove >= 0 && bufBlank < shift;
                                searchMove--)
                    {
                        if (buffer[searchMove] == 0) bufBlank++;
                        else break;
                    }
                    if (bufBlank > 0)
                    {
                        System.Array.Copy(buffer, headIdx, buffer, headIdx - bufBlank, squeezeInLeft - headIdx);
                        shift -= bufBlank; squeezeInLeft -= bufBlank;
                        headIdx -= bufBlank;
                    }
                }
            }

            if (shift == 0)
            {
                InsertItemDirect(index, itemId);
                return true;
            }
            else
            {
                Assert.CannotBeReached("断言失败：插入货物逻辑有误");
            }
        }

        return false;
    }

    // *****　插入货物（不挤压）　*****
    public bool TryInsertCargoNoSqueeze(int index, int cargoId)
    {
        // Inserts only if all ten cells from index-4 to index+5 are already empty, never moving
        // other cargo; Update uses it when a closed loop feeds its own start.
        if (index < kCargoLeftMargin || index + kCargoRightMargin >= bufferLength)
        {
            // 越界
            return false;
        }

        if (buffer[index + kCargoRightMargin] != 0)
        {
            // 无法进入
            return false;
        }

        int bufBegIdx = index - kCargoLeftMargin;
        int bufEndIdx = index + kCargoRightMargin;
        for (int i = bufBegIdx; i < bufEndIdx; i++)
        {
            if (buffer[i] != 0)
            {
                // 无法进入
                return false;
            }
        }

        InsertCargoDirect(index, cargoId);
        return true;
    }
    
    /// <summary>
    /// Writes a cargo into cells 0..9 without checking what is there; callers must have checked the
    /// cells first.
    /// </summary>
    public void InsertCargoAtHeadDirect(int cargoId)
    {
        buffer[0] = 0xf6;

        buffer[1] = 0xf7;
        buffer[2] = 0xf8;
        buffer[3] = 0xf9;

        buffer[4] = 0xfa;
        // The id is split into four base-100 digits, lowest first, each stored plus one: 12345 is
        // written as 46, 24, 2, 1, and readers rebuild it as (46-1) + (24-1)×100 + (2-1)×10000 +
        // (1-1)×1000000.
        buffer[5] = (byte)(cargoId % 100 + 1);   cargoId /= 100;
        buffer[6] = (byte)(cargoId % 100 + 1);   cargoId /= 100;
        buffer[7] = (byte)(cargoId % 100 + 1);   cargoId /= 100;
        buffer[8] = (byte)(cargoId % 100 + 1);

        buffer[9] = 0xff;
    }

    // *****　直接往指定位置写入货物，调用前已确认该位置可插入　*****
    private void InsertCargoDirect(int index, int cargoId)
    {
        // index is the sign cell, so the head goes four cells earlier.
        int idxChecked = index - kCargoLeftMargin;

        buffer[idxChecked] = 0xf6;

        buffer[idxChecked + 1] = 0xf7;
        buffer[idxChecked + 2] = 0xf8;
        buffer[idxChecked + 3] = 0xf9;

        buffer[idxChecked + 4] = 0xfa;
        buffer[idxChecked + 5] = (byte)(cargoId % 100 + 1);   cargoId /= 100;
        buffer[idxChecked + 6] = (byte)(cargoId % 100 + 1);   cargoId /= 100;
        buffer[idxChecked + 7] = (byte)(cargoId % 100 + 1);   cargoId /= 100;
        buffer[idxChecked + 8] = (byte)(cargoId % 100 + 1);

        buffer[idxChecked + kCargoLength - 1] = 0xff;
    }

    // *****　分配货物并直接往指定位置写入，调用前已确认该位置可插入　*****
    private void InsertItemDirect(int index, int itemId)
    {
        // The cargo is registered in the container here, and its returned id is what gets encoded.
        int cargoId = cargoContainer.AddCargo(itemId);  // !!!* 这里分配了CargoId
        int idxChecked = index - kCargoLeftMargin;

        buffer[idxChecked] = 0xf6;

        buffer[idxChecked + 1] = 0xf7;
        buffer[idxChecked + 2] = 0xf8;
        buffer[idxChecked + 3] = 0xf9;

        buffer[idxChecked + 4] = 0xfa;
        buffer[idxChecked + 5] = (byte)(cargoId % 100 + 1);   cargoId /= 100;
        buffer[idxChecked + 6] = (byte)(cargoId % 100 + 1);   cargoId /= 100;
        buffer[idxChecked + 7] = (byte)(cargoId % 100 + 1);   cargoId /= 100;
        buffer[idxChecked + 8] = (byte)(cargoId % 100 + 1);

        buffer[idxChecked + kCargoLength - 1] = 0xff;
    }

    /// <summary>
    /// Only cells 0 and 9 are checked before a new cargo is allocated and written into cells 0..9.
    /// </summary>
    public bool TryInsertItemAtHead(int itemId)
    {
        if (buffer[0] != 0 || buffer[9] != 0) return false;

        int cargoId = cargoContainer.AddCargo(itemId);  // !!!* 这里分配了CargoId

        buffer[0] = 0xf6;

        buffer[1] = 0xf7;
        buffer[2] = 0xf8;
        buffer[3] = 0xf9;

        buffer[4] = 0xfa;
        buffer[5] = (byte)(cargoId % 100 + 1);   cargoId /= 100;
        buffer[6] = (byte)(cargoId % 100 + 1);   cargoId /= 100;
        buffer[7] = (byte)(cargoId % 100 + 1);   cargoId /= 100;
        buffer[8] = (byte)(cargoId % 100 + 1);

        buffer[9] = 0xff;

        return true;
    }

    /// <summary>
    /// Scans sign positions from index to index + length inclusive and removes the first whole
    /// cargo found, returning its item id, or 0 if none. Signs too close to either end to hold a
    /// whole cargo are skipped. The item is read from the pool before RemoveCargo is called.
    /// </summary>
    public int TryPickItem(int index, int length)
    {
        for (int cellIdx = index; cellIdx <= index + length; cellIdx++)
        {
            if (cellIdx >= kCargoLeftMargin && cellIdx + kCargoRightMargin < bufferLength)
            {
                if (buffer[cellIdx] == 0xfa)
                {
                    int cargoId = buffer[cellIdx + 1] - 1 + (buffer[cellIdx + 2] - 1) * 100 + (buffer[cellIdx + 3] - 1) * 10000 + (buffer[cellIdx + 4] - 1) * 1000000;
                    int item = cargoContainer.cargoPool[cargoId].item;

                    System.Array.Clear(buffer, cellIdx - kCargoLeftMargin, kCargoLength);
                    int maxChangedIdx = cellIdx + kCargoRightMargin + 1;  // 因为排序是找非空开始的，要包含移动完的和原本非空的末尾
                    if (updateLen < maxChangedIdx) updateLen = maxChangedIdx;

                    cargoContainer.RemoveCargo(cargoId);

                    return item;
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Same as the two-argument form, but a non-zero filter skips cargo whose item differs; skipped
    /// cargo stays on the path and scanning continues.
    /// </summary>
    public int TryPickItem(int index, int length, int filter)
    {
        for (int cellIdx = index; cellIdx <= index + length; cellIdx++)
        {
            if (cellIdx >= kCargoLeftMargin && cellIdx + kCargoRightMargin < bufferLength)
            {
                if (buffer[cellIdx] == 0xfa)
                {
                    int cargoId = buffer[cellIdx + 1] - 1 + (buffer[cellIdx + 2] - 1) * 100 + (buffer[cellIdx + 3] - 1) * 10000 + (buffer[cellIdx + 4] - 1) * 1000000;
                    int item = cargoContainer.cargoPool[cargoId].item;

                    if (filter == 0 || item == filter)
                    {
                        System.Array.Clear(buffer, cellIdx - kCargoLeftMargin, kCargoLength);
                        int maxChangedIdx = cellIdx + kCargoRightMargin + 1;  // 因为排序是找非空开始的，要包含移动完的和原本非空的末尾
                        if (updateLen < maxChangedIdx) updateLen = maxChangedIdx;

                        cargoContainer.RemoveCargo(cargoId);

                        return item;
                    }
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Adds a further test that the item equals one of needs[0]..needs[5], so needs must have at
    /// least six entries.
    /// </summary>
    public int TryPickItem(int index, int length, int filter, int[] needs)
    {
        for (int cellIdx = index; cellIdx <= index + length; cellIdx++)
        {
            if (cellIdx >= kCargoLeftMargin && cellIdx + kCargoRightMargin < bufferLength)
            {
                if (buffer[cellIdx] == 0xfa)
                {
                    int cargoId = buffer[cellIdx + 1] - 1 + (buffer[cellIdx + 2] - 1) * 100 + (buffer[cellIdx + 3] - 1) * 10000 + (buffer[cellIdx + 4] - 1) * 1000000;
                    int item = cargoContainer.cargoPool[cargoId].item;

                    if (filter == 0 || item == filter)
                    {
                        // 超过6格需求时失效，可以按需求扩大
                        if (item == needs[0] || item == needs[1] || item == needs[2] || item == needs[3] || item == needs[4] || item == needs[5])
                        {
                            System.Array.Clear(buffer, cellIdx - kCargoLeftMargin, kCargoLength);
                            int maxChangedIdx = cellIdx + kCargoRightMargin + 1;  // 因为排序是找非空开始的，要包含移动完的和原本非空的末尾
                            if (updateLen < maxChangedIdx) updateLen = maxChangedIdx;

                            cargoContainer.RemoveCargo(cargoId);

                            return item;
                        }
                    }
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Clears the cargo whose sign sits at bufferLength-6, that is, a cargo filling the last ten
    /// cells, and releases the caller-supplied cargoId from the container rather than decoding it
    /// from the buffer.
    /// </summary>
    public void TryRemoveItemAtRear(int cargoId) // 提前确认后移除缓冲区的货物
    {
        // With bufferLength 100 the rear cargo's sign is cell 94 and the cargo covers 90..99.
        int cargoIdxInBuf = bufferLength - kCargoRightMargin - 1;
        if (buffer[cargoIdxInBuf] == 0xfa)
        {
            cargoContainer.RemoveCargo(cargoId);
            System.Array.Clear(buffer, cargoIdxInBuf - kCargoLeftMargin, kCargoLength);
            int maxChangedIdx = cargoIdxInBuf + kCargoRightMargin + 1;  // 因为排序是找非空开始的，要包含移动完的和原本非空的末尾
            if (updateLen < maxChangedIdx) updateLen = maxChangedIdx;
        }
    }

    public bool HasCargoAtRear()
    {
        int cargoIdxInBuf = bufferLength - kCargoRightMargin - 1;
        if (buffer[cargoIdxInBuf] == 0xfa) return true;
        return false;
    }

    /// <summary>
    /// Checks only cell 9, the rear cell of a cargo written at the head.
    /// </summary>
    public bool TestBlankAtHead()
    {
        return buffer[9] == 0;
    }

    /// <summary>
    /// Same test as HasCargoAtRear.
    /// </summary>
    public bool TestCargoAtRear()
    {
        if (buffer[bufferLength - kCargoRightMargin - 1] == 0xfa) return true;
        return false;
    }

    /// <summary>
    /// Decodes the id of the cargo in the last ten cells, or returns -1 when none is there.
    /// </summary>
    public int GetCargoIdAtRear() // 提前确认
    {
        int cargoIdxInBuf = bufferLength - kCargoRightMargin - 1;
        if (buffer[cargoIdxInBuf] == 0xfa)
        {
            return buffer[cargoIdxInBuf + 1] - 1 + (buffer[cargoIdxInBuf + 2] - 1) * 100 + (buffer[cargoIdxInBuf + 3] - 1) * 10000 + (buffer[cargoIdxInBuf + 4] - 1) * 1000000;
        }

        return -1;
    }

    /// <summary>
    /// Returns the item of that cargo via the container pool, or 0 when none is there.
    /// </summary>
    public int GetItemIdAtRear() // 提前确认
    {
        int cargoIdxInBuf = bufferLength - kCargoRightMargin - 1;
        if (buffer[cargoIdxInBuf] == 0xfa)
        {
            return cargoContainer.cargoPool[buffer[cargoIdxInBuf + 1] - 1 + (buffer[cargoIdxInBuf + 2] - 1) * 100 + (buffer[cargoIdxInBuf + 3] - 1) * 10000 + (buffer[cargoIdxInBuf + 4] - 1) * 1000000].item;
        }

        return 0;
    }

    /// <summary>
    /// Takes the rear cargo only if its item matches one of needs[0]..needs[5], checked in that
    /// order so the lowest matching slot wins, and reports that slot through needIdx; otherwise
    /// needIdx stays -1 and 0 is returned.
    /// </summary>
    public int TryPickItemAtRear(int[] needs, out int needIdx)   // 本方法依赖于在调用前确认了缓冲区末尾有完整的货物
    {
        needIdx = -1;
        int cargoIdxInBuf = bufferLength - kCargoRightMargin - 1;

        if (buffer[cargoIdxInBuf] == 0xfa)
        {
            int cargoId = buffer[cargoIdxInBuf + 1] - 1 + (buffer[cargoIdxInBuf + 2] - 1) * 100 + (buffer[cargoIdxInBuf + 3] - 1) * 10000 + (buffer[cargoIdxInBuf + 4] - 1) * 1000000;
            int item = cargoContainer.cargoPool[cargoId].item;

            if (item == needs[0])
            {
                System.Array.Clear(buffer, cargoIdxInBuf - kCargoLeftMargin, kCargoLength);
                int maxChangedIdx = cargoIdxInBuf + kCargoRightMargin + 1;  // 因为排序是找非空开始的，要包含移动完的和原本非空的末尾
                if (updateLen < maxChangedIdx) updateLen = maxChangedIdx;

                cargoContainer.RemoveCargo(cargoId);

                needIdx = 0;
                return item;
            }
            else if (item == needs[1])
            {
                System.Array.Clear(buffer, cargoIdxInBuf - kCargoLeftMargin, kCargoLength);
                int maxChangedIdx = cargoIdxInBuf + kCargoRightMargin + 1;  // 因为排序是找非空开始的，要包含移动完的和原本非空的末尾
                if (updateLen < maxChangedIdx) updateLen = maxChangedIdx;

                cargoContainer.RemoveCargo(cargoId);

                needIdx = 1;
                return item;
            }
            else if (item == needs[2])
            {
                System.Array.Clear(buffer, cargoIdxInBuf - kCargoLeftMargin, kCargoLength);
                int maxChangedIdx = cargoIdxInBuf + kCargoRightMargin + 1;  // 因为排序是找非空开始的，要包含移动完的和原本非空的末尾
                if (updateLen < maxChangedIdx) updateLen = maxChangedIdx;

                cargoContainer.RemoveCargo(cargoId);

                needIdx = 2;
                return item;
            }
            else if (item == needs[3])
            {
                System.Array.Clear(buffer, cargoIdxInBuf - kCargoLeftMargin, kCargoLength);
                int maxChangedIdx = cargoIdxInBuf + kCargoRightMargin + 1;  // 因为排序是找非空开始的，要包含移动完的和原本非空的末尾
                if (updateLen < maxChangedIdx) updateLen = maxChangedIdx;

                cargoContainer.RemoveCargo(cargoId);

                needIdx = 3;
                return item;
            }
            else if (item == needs[4])
            {
                System.Array.Clear(buffer, cargoIdxInBuf - kCargoLeftMargin, kCargoLength);
                int maxChangedIdx = cargoIdxInBuf + kCargoRightMargin + 1;  // 因为排序是找非空开始的，要包含移动完的和原本非空的末尾
                if (updateLen < maxChangedIdx) updateLen = maxChangedIdx;

                cargoContainer.RemoveCargo(cargoId);

                needIdx = 4;
                return item;
            }
            else if (item == needs[5])
            {
                System.Array.Clear(buffer, cargoIdxInBuf - kCargoLeftMargin, kCargoLength);
                int maxChangedIdx = cargoIdxInBuf + kCargoRightMargin + 1;  // 因为排序是找非空开始的，要包含移动完的和原本非空的末尾
                if (updateLen < maxChangedIdx) updateLen = maxChangedIdx;

                cargoContainer.RemoveCargo(cargoId);

                needIdx = 5;
                return item;
            }
        }

        return 0;
    }
    
    /// <summary>
    /// Clears the rear cargo's cells and returns its id without calling RemoveCargo, so the cargo
    /// stays registered in the container; returns -1 when the last ten cells hold no cargo.
    /// </summary>
    public int TryPickCargoAtEnd()
    {
        int cargoIdxInBuf = bufferLength - kCargoRightMargin - 1;
        if (buffer[cargoIdxInBuf] == 0xfa)
        {
            int cargoId = buffer[cargoIdxInBuf + 1] - 1 + (buffer[cargoIdxInBuf + 2] - 1) * 100 + (buffer[cargoIdxInBuf + 3] - 1) * 10000 + (buffer[cargoIdxInBuf + 4] - 1) * 1000000;

            System.Array.Clear(buffer, cargoIdxInBuf - kCargoLeftMargin, kCargoLength);
            int maxChangedIdx = cargoIdxInBuf + kCargoRightMargin + 1;  // 因为排序是找非空开始的，要包含移动完的和原本非空的末尾
            if (updateLen < maxChangedIdx) updateLen = maxChangedIdx;

            return cargoId;
        }

        return -1;
    }

    /// <summary>
    /// Erases and releases the cargo that occupies index without starting there, by searching back
    /// to its head; an empty cell or a head at index leaves the buffer untouched. PathCopy and
    /// PathOpen call it so a split never leaves part of a cargo on either side.
    /// </summary>
    public void RemoveCargoAcrossIndex(int index)
    {
        // 移除跨越 index 的货物, 先找出头部
        if (buffer[index] == 0) return; // 此处为空
        if (buffer[index] == 0xf6) return; // 货物头部正好在切断处，没有跨越的货物

        int cargoHeadIdx = -1;
        for (int inx = index; inx >= 0; inx--)
        {
            if (buffer[inx] == 0xf6)
            {
                cargoHeadIdx = inx;
                break;
            }
        }
        Assert.True(cargoHeadIdx >= 0);

        if (cargoHeadIdx >= 0)
        {
            int cargoSignIdx = cargoHeadIdx + kCargoLeftMargin;
            // The id bytes start one cell after the sign, which is four cells after the head.
            int cargoId = buffer[cargoSignIdx + 1] - 1 + (buffer[cargoSignIdx + 2] - 1) * 100 + (buffer[cargoSignIdx + 3] - 1) * 10000 + (buffer[cargoSignIdx + 4] - 1) * 1000000;
            cargoContainer.RemoveCargo(cargoId);

            System.Array.Clear(buffer, cargoHeadIdx, kCargoLength);
        }
    }

    /// <summary>
    /// Releases and clears every cargo touching cells begin through end, first widening the range
    /// to whole cargos. An end of 0 means the last cell, and an end below begin is raised to begin.
    /// </summary>
    public void RemoveCargosInSegment(int begin, int end)
    {
        if (end == 0) end = bufferLength - 1;
        if (end < begin) end = begin;

        // 寻找范围中的第一个头部
        if (buffer[begin] != 0)
        {
            // If begin lands inside a cargo, the range starts at that cargo's head; if end lands
            // inside one, it stops at that cargo's rear.
            for (int index = begin; index >= 0; index--)
            {
                if (buffer[index] == 0xf6)
                {
                    begin = index;
                    break;
                }
            }
        }

        // 寻找范围中的最后一个结尾
        if (buffer[end] != 0)
        {
            for (int index = end; index < bufferLength; index++)
            {
                if (buffer[index] == 0xff)
                {
                    end = index;
                    break;
                }
            }
        }

        // 分析范围中的数据并将所有封装了货物的对象释放引用
        int index_MERangeLoop = begin;
        while (index_MERangeLoop <= end)
        {
            int mark = kCargoRightMargin;
            int blank = kCargoLength;
            if (buffer[index_MERangeLoop] == 0)
            {
                // Empty cells are stepped over five at a time.
                index_MERangeLoop += mark;
                continue;
            }
            else if (buffer[index_MERangeLoop] == 0xfa)
            {
                int cargoId = buffer[index_MERangeLoop + 1] - 1 + (buffer[index_MERangeLoop + 2] - 1) * 100 + (buffer[index_MERangeLoop + 3] - 1) * 10000 + (buffer[index_MERangeLoop + 4] - 1) * 1000000;
                cargoContainer.RemoveCargo(cargoId);
                index_MERangeLoop += blank;
                continue;
            }
            else if (0xf6 <= buffer[index_MERangeLoop] && buffer[index_MERangeLoop] < 0xfa)
            {
                // For the markers 0xF6..0xF9, 250 minus the byte is the distance to the sign 0xFA
                // (250): a head 0xF6 advances 4 cells and 0xF8 advances 2.
                index_MERangeLoop += 250 - buffer[index_MERangeLoop];
                int cargoId = buffer[index_MERangeLoop + 1] - 1 + (buffer[index_MERangeLoop + 2] - 1) * 100 + (buffer[index_MERangeLoop + 3] - 1) * 10000 + (buffer[index_MERangeLoop + 4] - 1) * 1000000;
                cargoContainer.RemoveCargo(cargoId);
                index_MERangeLoop += blank;
                continue;
            }
            else
            {
                Assert.CannotBeReached("断言失败：buffer数据有误");
                break;
            }
        }
        // Every cell of the widened range is zeroed after its cargos have been released.
        System.Array.Clear(buffer, begin, end - begin + 1);
    }

    /// <summary>
    /// Copies each cargo's pose from its sign cell into the container pool, walking the buffer with
    /// the same stepping as RemoveCargosInSegment.
    /// </summary>
    public void PresentCargos()
    {
        Cargo[] pool = cargoContainer.cargoPool;
        int mark = kCargoRightMargin;
        int blank = kCargoLength;

        int index_PCLoop = 0;
        while (index_PCLoop < bufferLength)
        {
            if (buffer[index_PCLoop] == 0)
            {
                index_PCLoop += mark;
                continue;
            }
            else if (buffer[index_PCLoop] == 0xfa)
            {
                int cargoId = buffer[index_PCLoop + 1] - 1 + (buffer[index_PCLoop + 2] - 1) * 100 + (buffer[index_PCLoop + 3] - 1) * 10000 + (buffer[index_PCLoop + 4] - 1) * 1000000;
                
                pool[cargoId].position = pointPos[index_PCLoop];
                pool[cargoId].rotation = pointRot[index_PCLoop];
                
                index_PCLoop += blank;
                continue;
            }
            else if (0xf6 <= buffer[index_PCLoop] && buffer[index_PCLoop] < 0xfa)
            {
                index_PCLoop += 250 - buffer[index_PCLoop];
                int cargoId = buffer[index_PCLoop + 1] - 1 + (buffer[index_PCLoop + 2] - 1) * 100 + (buffer[index_PCLoop + 3] - 1) * 10000 + (buffer[index_PCLoop + 4] - 1) * 1000000;

                pool[cargoId].position = pointPos[index_PCLoop];
                pool[cargoId].rotation = pointRot[index_PCLoop];

                index_PCLoop += blank;
                continue;
            }
            else
            {
                Assert.CannotBeReached("断言失败：buffer数据有误");
                break;
            }
        }
    }

    /// <summary>
    /// Advances cargo by one tick. First, if an output exists and a cargo fills the last ten cells,
    /// that cargo is offered to outputPath and, on success, cleared here without being released,
    /// since the same cargo id now lives on the other path. Then cargo slides toward the end chunk
    /// by chunk from the last chunk backward, each chunk moving up to its speed in cells into the
    /// blanks ahead of it.
    /// </summary>
    public void Update()
    {
        if (outputPath != null)
        {
            int cargoIdxInBuf = bufferLength - kCargoRightMargin - 1;
            if (buffer[cargoIdxInBuf] == 0xfa)
            {
                int cargoId = buffer[cargoIdxInBuf + 1] - 1 + (buffer[cargoIdxInBuf + 2] - 1) * 100 + (buffer[cargoIdxInBuf + 3] - 1) * 10000 + (buffer[cargoIdxInBuf + 4] - 1) * 1000000;
                // A closed path feeds itself, so it uses the insert that never squeezes its own
                // cargo.
                if (closed)
                {
                    if (outputPath.TryInsertCargoNoSqueeze(outputIndex, cargoId))
                    {
                        System.Array.Clear(buffer, cargoIdxInBuf - kCargoLeftMargin, kCargoLength);
                        // After a handoff the whole path must be reconsidered.
                        updateLen = bufferLength;
                    }
                }
                else
                {
                    if (outputPath.TryInsertCargo(outputIndex, cargoId))
                    {
                        System.Array.Clear(buffer, cargoIdxInBuf - kCargoLeftMargin, kCargoLength);
                        updateLen = bufferLength;
                    }
                }
            }
        }
        else if (bufferLength <= kCargoLength)
        {
            // Without an output, paths of at most ten cells are left untouched.
            return;
        }

        // 找出有效的长度末尾
        for (int i = updateLen - 1; i >= 0; i--)
        {
            // Lowers updateLen past the run of occupied cells just below it, since cargo packed
            // against that bound cannot move.
            if (buffer[i] == 0) break;
            updateLen--;
        }
        if (updateLen == 0) return;

        // maxMoveIdx is the exclusive bound cargo may advance into; each chunk lowers it for the
        // chunks behind it.
        int maxMoveIdx = updateLen;
        for (int ci = chunkCount - 1; ci >= 0; ci--)
        {
            int chkBegin = chunks[ci * 3];
            // The third value of a chunk is the most cells its cargo may advance per call.
            int chkStepLength = chunks[ci * 3 + 2];
            if (chkBegin >= maxMoveIdx) continue;

            int chkMoveBeginIdx = chkBegin;

            // !!! 重要！！！ 一定要确保 chunk 的开头被更正为非空货物的头部！否则首尾将会拼接出错 !!!
            if (buffer[chkMoveBeginIdx] != 0)
            {
                // A cargo belongs to the chunk that holds its sign. A sign from begin-5 to begin-1
                // belongs to the previous chunk, and the move then starts right after that cargo's
                // rear; a sign from begin to begin+3 makes the move start at its head. With begin
                // 20 and a sign at 17, the start becomes 23.
                for (int just = chkMoveBeginIdx - kCargoRightMargin; just < chkMoveBeginIdx + kCargoLeftMargin; just++)
                {
                    if (just < 0) continue;
                    if (buffer[just] == 0xfa)
                    {
                        if (just < chkMoveBeginIdx) // 已知 just + kCargoRightMargin >= chkMoveBeginIdx
                        {
                            int newChkBegin = just + kCargoRightMargin + 1;
                            chkMoveBeginIdx = newChkBegin;
                        }
                        else
                        {
                            int newChkBegin = just - kCargoLeftMargin;
                            chkMoveBeginIdx = newChkBegin;
                        }
                        break;
                    }
                }
            }

            int index_TryDUMLoop = 0;
            // Repeats until the chunk has moved its speed in cells or less than a cargo length of
            // room is left. Example: speed 2, start 0, maxMoveIdx 40, empty cells 38 and 39 and a
            // cargo at 28..37 give shift 2; cells 0..37 move to 2..39, cells 0 and 1 are cleared,
            // and maxMoveIdx then drops over the cargo now at 30..39 to 30 if cell 29 is empty.
            while (index_TryDUMLoop < chkStepLength)
            {
                int glideRange = maxMoveIdx - chkMoveBeginIdx;
                if (glideRange < kCargoLength) break;

                int shift = 0;
                // Counts blanks directly below maxMoveIdx, capped at the steps this chunk still
                // has.
                for (int si = 0; si < chkStepLength - index_TryDUMLoop; si++)
                {
                    int maxMoveLoopIdx = maxMoveIdx - 1 - si;
                    if (buffer[maxMoveLoopIdx] == 0)
                    {
                        shift++;
                    }
                    else
                    {
                        break;
                    }
                }

                if (shift > 0)
                {
                    // The whole span from the chunk start up to the blanks is shifted forward at
                    // once, so cargo inside the chunk keeps its spacing.
                    System.Array.Copy(buffer, chkMoveBeginIdx, buffer, chkMoveBeginIdx + shift, glideRange - shift);
                    System.Array.Clear(buffer, chkMoveBeginIdx, shift);
                    index_TryDUMLoop += shift;
                }

                // maxMoveIdx is pulled back over the now packed cells so the next iteration looks
                // for blanks behind them.
                for (int si = maxMoveIdx - 1; si >= 0; si--)
                {
                    if (buffer[si] == 0) break;
                    maxMoveIdx--;
                }
            }

            // maxMoveIdx 及时自修复，避免出现段头部被覆盖的情况
            int idxRepairToChkStartForIndexTry = chkMoveBeginIdx + (index_TryDUMLoop == 0 ? 1 : index_TryDUMLoop);
            // The chunks behind may advance only up to this chunk's start plus the cells it moved,
            // or plus one when it moved nothing.
            if (maxMoveIdx > idxRepairToChkStartForIndexTry) maxMoveIdx = idxRepairToChkStartForIndexTry;
        }
    }

    /// <summary>
    /// The test buttons insert items 2001 and 2002 with their sign at cell 4, that is, into cells
    /// 0..9.
    /// </summary>
    public void DebugGUI()
    {
        DGUI.Field("ID", id);
        DGUI.Field("Length", bufferLength);
        if (closed)
        {
            DGUI.color = Color.yellow;
            DGUI.Field("Closed", "True");
            DGUI.color = Color.white;
        }
        DGUI.Field("Capacity", capacity);
        DGUI.Field("Update Length", updateLen);
        string outform = outputPath == null ? "(null)" : "Path " + outputPath.id;
        if (outputIndex >= 0) outform += " : " + outputIndex;
        DGUI.Field("Output", outform);
        DGUI.Array("Inputs", inputPaths);
        DGUI.Array("Related Belts", belts);
        DGUI.Space(4);
        DGUI.Label("Tests");
        if (DGUI.Button("Add Cargo 2001"))
        {
            TryInsertItem(4, 2001);
        }
        if (DGUI.Button("Add Cargo 2002"))
        {
            TryInsertItem(4, 2002);
        }
        if (DGUI.Button("Pick Cargo"))
        {
            // The scan covers signs bufferLength-15 through bufferLength-5; for 100 cells that is
            // 85..95, which includes the rear cargo's sign at 94.
            TryPickItem(bufferLength - 5 - kCargoLength, kCargoLength);
        }
    }

    /// <summary>
    /// Draws the path for debugging: a line between neighbouring cells coloured by chunk speed and
    /// faded at or past updateLen, a short tick per cell whose colour and height mark empty, head
    /// or rear, sign, or other cargo cells, a green polyline from each head through its sign to its
    /// rear, and a link from the rear sign to the output's entry cell.
    /// </summary>
    public void DrawDebugLine()
    {
        Vector3 lastPos = Vector3.zero;
        for (int k = 0; k < chunkCount; k++)
        {
            int begin = chunks[k * 3];
            int length = chunks[k * 3 + 1];
            int speedLevel = chunks[k * 3 + 2];
            for (int j = begin; j < begin + length; j++)
            {
                // The last cell has no successor, so no segment starts there.
                if (j < bufferLength - 1)
                {
                    Color color = Color.white;
                    if (speedLevel == 1)
                    {
                        color = new Color(1, 0.92f, 0.4f, 1);
                    }
                    else if (speedLevel == 2)
                    {
                        color = new Color(1, 0.45f, 0.4f, 1);
                    }
                    else if (speedLevel == 3)
                    {
                        color = new Color(0, 1f, 0.6f, 1);
                    }
                    else if (speedLevel > 3)
                    {
                        color = new Color(0, 0.5f, 1f, 1);
                    }
                    if (j >= updateLen)
                    {
                        color.a = 0.2f;
                    }

                    Debug.DrawLine(pointPos[j], pointPos[j + 1], color);
                }

                // The up offset comes from Maths.EulerUp, given only the x and y components of the
                // cell's rotation.
                Vector3 upv = Maths.EulerUp(new Vector3(pointRot[j].x, pointRot[j].y));
                float yScale = 0.02f;
                Color color2 = Color.white;
                if (buffer[j] == 0xf6 || buffer[j] == 0xff)
                {
                    color2 = Color.yellow;
                    yScale = 0.1f;
                }
                else if (buffer[j] == 0xfa)
                {
                    color2 = Color.cyan;
                    yScale = 0.07f;
                }
                else if (buffer[j] != 0)
                {
                    color2 = Color.green;
                    yScale = 0.04f;
                }

                Debug.DrawLine(pointPos[j], pointPos[j] + upv * yScale, color2);


                // lastPos carries the previous point of the head-sign-rear polyline across cells;
                // a rear resets it to zero.
                if (buffer[j] == 0xf6)
                {
                    lastPos = pointPos[j] + upv * 0.04f;
                    continue;
                }
                if (buffer[j] == 0xfa)
                {
                    Vector3 newPos = pointPos[j] + upv * 0.04f;
                    Debug.DrawLine(lastPos, newPos, Color.green);
                    lastPos = newPos;
                    continue;
                }

                if (buffer[j] == 0xff)
                {
                    Vector3 newPos = pointPos[j] + upv * 0.04f;
                    Debug.DrawLine(lastPos, newPos, Color.green);
                    lastPos = Vector3.zero;
                    continue;
                }
            }
        }

        // The link starts at the rear sign cell bufferLength-6 and ends at the output path's cell
        // outputIndex.
        if (outputPath != null)
        {
            int tailIdx = bufferLength - kCargoRightMargin - 1;
            Vector3 tailUp = Maths.EulerUp(new Vector3(pointRot[tailIdx].x, pointRot[tailIdx].y));
            Vector3 tailPos = pointPos[tailIdx] + tailUp * 0.02f;
            Vector3 nextUp = Maths.EulerUp(new Vector3(outputPath.pointRot[outputIndex].x, outputPath.pointRot[outputIndex].y));
            Vector3 nextPos = outputPath.pointPos[outputIndex] + nextUp * 0.02f;
            Debug.DrawLine(tailPos, nextPos, new Color(1f, 0.3f, 0.6f, 1f));
        }
    }
}
