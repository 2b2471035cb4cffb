/*
 * Records a rolling window of per-frame transform poses, player state flags and timed events in a
 * ring buffer. It plays them back by interpolating between the two frames around a requested time,
 * and saves or loads them as a versioned binary file. Recording is StartFrame followed by the
 * AddSample calls, which all write into the slot StartFrame picked; playback goes through
 * SetAtTime and TriggerEvents, with times relative to the oldest buffered frame. Save writes an
 * uncompressed header naming level, character, outfit and hat, then an optionally gzipped body
 * from SaveReplay. Load applies that header to the game state, and LoadReplay rebuilds the buffers
 * in the same order. The nested Writer and Reader intern strings and store transforms by hierarchy
 * path, so recorded objects are looked up by path again on load.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;

public class ReplaySystem
{
	private const int currentSerialiseVersion = 2;										// Replay version
	public static ReplaySystem activeReplay;											// Most recently used
	private int 		numTransforms;													// Just a cache of the number of transforms being recorded
	private int			numFramesValid;													// Number of frames starting from frames start that are valid - starts at 0 to show no valid frames
	private int			frameStart;														// Absolute index in frames array that is frame[0] in recorded history
	private int			maxFrames;														// Total number of frames to buffer
	private FrameTransform[]	frameData;												// All transforms for all frames interleaved: transformIndex + frameID*numTransforms
	private MiscFrameData[]		miscFrameData;											// Any non-transform data for the computer each frame (i.e. if GameObject is active...)
	private float[]		frameTime;														// Recorded, accumulated time for every frame (handles varying framerate for free)
	private List<TimedEvent> events;													// A list of events sorted by time
	private int			thisFrameTransform;												// This frame's current position in the per-frame transform array
	private int			thisFrameID;													// This frame's absolute position
	private int serialiseVersion;														// Determines file format when serialising

	/// <summary>
	/// Field initializers run first, so maximumReplayLength is already 15 here. numTransforms
	/// starts at 0, the size check passes, and buffers for 450 frames of 100 transforms (45,000
	/// slots) are allocated.
	/// </summary>
	public ReplaySystem()
	{
		SetNumTransforms(100);
		events = new List<TimedEvent>();
	}

	/// <summary>
	/// One run record: the count of consecutive frames sharing these flags, then mood, ragdoll and
	/// ghost. The ghost bool is read back by ReadRun only for version 2 and later.
	/// </summary>
	private void WriteRun(MiscFrameData data, int runLength, Writer stream)
	{
		stream.Write7BitEncodedInt(runLength);
		stream.Write7BitEncodedInt((int)data.playerMood);
		stream.Write(data.playerRagdolling);
		stream.Write(data.playerIsGhost);
	}
	private void ReadRun(out MiscFrameData data, out int runLength, Reader stream)
	{
		runLength = stream.Read7BitEncodedInt();
		data.playerMood = (ECharacterMood)stream.Read7BitEncodedInt();
		data.playerRagdolling = stream.ReadBoolean();
		// Version 1 files carry no ghost flag, so older replays play back with it off.
		if (serialiseVersion >= 2)
		{
			data.playerIsGhost = stream.ReadBoolean();
		}
		else
		{
			data.playerIsGhost = false;
		}
	}

	/// <summary>
	/// Writes to test_replay.dat relative to the process working directory, replacing any earlier
	/// file.
	/// </summary>
	public void TestSave(bool compressed=true)
	{
		Stream f = new FileStream("test_replay.dat", FileMode.Create);
		Save(f, compressed);
		f.Close();
	}

	public void TestLoad()
	{
		Stream f = new FileStream("test_replay.dat", FileMode.Open);
		try
		{
			// Applies the header to the game state and reads the body into this instance.
			Load(f, this);
		}
		finally
		{
			f.Close();
		}
	}

	public void Save(Stream f, bool compressed = true)
	{
		GZipOutputStream compshit = null;

		// The header goes through a plain BinaryWriter, so its strings are full length-prefixed
		// strings rather than Writer's interned IDs, matching the plain BinaryReader in Load.
		BinaryWriter filestream = new BinaryWriter(f);
		serialiseVersion = currentSerialiseVersion;
		filestream.Write(serialiseVersion);
		filestream.Write(GameManager.Instance.CurrentLevel.m_name);
		filestream.Write(GameManager.Instance.CurrentCharacter.id);
		filestream.Write(GameManager.Instance.CurrentCharacter.CurrentOutfit.id); // there are times when selected character != character in replay (FUTD)
		filestream.Write(ItemDataBank.Instance.CurrentHat != null ? ItemDataBank.Instance.CurrentHat.Reference : "none");
		filestream.Write(compressed);
		// Flushing before the gzip stream wraps f keeps the header bytes uncompressed and ahead of
		// the body, so Load can read the compressed flag before choosing how to read the rest.
		filestream.Flush();

		if(compressed)
		{
			compshit = new GZipOutputStream(f);
		}
		
		Writer stream = new Writer(compressed ? compshit : f);
				
		SaveReplay(stream);
		
		stream.Flush();
		if(compressed)
		{
			// Finish completes the gzip data; f itself is left for the caller to close.
			compshit.Finish();
		}
		Debug.Log(stream.BaseStream.Length);

	}

	/// <summary>
	/// Reads the leading version int from the stream's current position, advancing it, and accepts
	/// this version or any older one.
	/// </summary>
	public static bool IsReplayVersionOK(Stream _stream)
	{
		BinaryReader filestream = new BinaryReader(_stream);
		int serialiseVersion = filestream.ReadInt32();
		return serialiseVersion <= currentSerialiseVersion;
	}

	/// <summary>
	/// Returns false for a version newer than this code writes. The header is applied to the game
	/// state before the body is read; with a null output only the header is applied and true is
	/// returned, otherwise the result is LoadReplay's.
	/// </summary>
	public static bool Load(Stream f, ReplaySystem output)
	{
        bool replayReadResult = false;

        GameManager gameManager = GameManager.Instance;

		BinaryReader filestream = new BinaryReader(f);
		int serialiseVersion = filestream.ReadInt32();

		if (serialiseVersion > currentSerialiseVersion)
		{
			return false;
		}

		string level = filestream.ReadString();
		string chid = filestream.ReadString();
		string chouid = filestream.ReadString();
		string hatid = filestream.ReadString();
		bool compressed = filestream.ReadBoolean();

		gameManager.SetCurrentLevel(level);
		gameManager.SetCharacter(chid);
		gameManager.CurrentCharacter.CurrentOutfit = gameManager.CurrentCharacter.GetOutfit(chouid);
		ItemDataBank.Instance.CurrentHat = ItemDataBank.Instance.GetHat(hatid);

		if (output == null)
		{
			return true;
		}

		GZipInputStream compshit = null;
		if (compressed)
		{
			compshit = new GZipInputStream(f, (int)f.Length);
		}

		// Set before LoadReplay because ReadRun and every event Read branch on the file's version.
		output.serialiseVersion = serialiseVersion;
		Reader stream = new Reader(compressed ? compshit : f);
		Debug.Log(f.Length);
		replayReadResult = output.LoadReplay(stream);

        return replayReadResult;
	}

	/// <summary>
	/// Body layout, in order: frame count with run-length misc data, then the event list, then each
	/// frame's time and recorded transforms. LoadReplay reads the same sections in the same order.
	/// </summary>
	private void SaveReplay(Writer stream)
	{
		stream.Write7BitEncodedInt(numFramesValid);
		MiscFrameData data = miscFrameData[frameStart];
		int rl = 0;
		for(int i = 0; i < numFramesValid; ++i)
		{
			int idx = (frameStart+i) % maxFrames;
			// Run-length example: flags A,A,B over three frames write (2,A) inside the loop, then
			// (1,B) after it.
			if (MiscFrameData.AreEqual(miscFrameData[idx], data) == true)
			{
				++rl;
			}
			else
			{
				WriteRun(data, rl, stream);
				data = miscFrameData[idx];
				rl = 1;
			}
		}
		// An empty replay has no run, as the load reads none.
		if (numFramesValid > 0)
		{
			WriteRun(data, rl, stream);
		}
		Sentinel(stream);

		// The count includes events of unknown types; each of those is written as a lone 0 tag
		// with no time or body, and the loader skips such tags without reading further.
		stream.Write(events.Count);
		int last = 0;
		foreach(TimedEvent e in events)
		{
			if (e is SoundEvent)
			{
				stream.WriteByte(1);
			}
			else if (e is waterSplash.SplashData)
			{
				stream.WriteByte(2);
			}
			else if (e is MainHUD.ScoreEvent)
			{
				stream.WriteByte(3);
			}
			else if (e is BigBallAnimator.ReplayEvent)
			{
				stream.WriteByte(4);
			}
			else
			{
				stream.WriteByte(0);
				continue;
			}
			// Times are quantised to 1/50 s and delta-coded against the previous written event.
			// The list is kept sorted, so deltas are not negative. Example: times 0.1 and 0.35
			// become 5 and 17, are written as 5 and 12, and load back as 0.1 and 0.34.
			int t = Mathf.FloorToInt(e.m_Time*50);
			stream.Write7BitEncodedInt(t-last);
			last = t;
			e.Write(stream, serialiseVersion);
		}
		Sentinel(stream);


		for(int i = 0; i < numFramesValid; ++i)
		{
			int idx = (frameStart+i) % maxFrames;

			stream.Write(frameTime[idx]);

			// Only occupied slots are written, preceded by their count, so empty slots cost
			// nothing.
			int off = idx * numTransforms;
			int numRecorded = 0;
			for(int j = off; j < off + numTransforms; ++j)
			{
				if(frameData[j].transform != null)
				{
					++numRecorded;
				}
			}
			stream.Write7BitEncodedInt(numRecorded);
			for(int j = off; j < off + numTransforms; ++j)
			{
				if(frameData[j].transform != null)
				{
					stream.Write(frameData[j].transform);
					stream.Write(frameData[j].localPosition);
					stream.Write(frameData[j].localRotation);
				}
			}
		}
		Sentinel(stream);
	}
	
	/// <summary>
	/// Loaded frames are laid out from index 0. Any count out of range sets numFramesValid to 0 and
	/// returns false, so a bad file reads as an empty replay; data already read into the buffers is
	/// left there.
	/// </summary>
	private bool LoadReplay(Reader stream)
	{
		frameStart = 0;
		numFramesValid = stream.Read7BitEncodedInt();
		if (numFramesValid < 0 || numFramesValid > maxFrames)
		{
			numFramesValid = 0;
			return false;
		}
		int f = 0;
		while(f < numFramesValid)
		{
			MiscFrameData data;
			int run;
			ReadRun(out data, out run, stream);
			// A zero or negative run ends the run list early; frames it does not cover keep
			// whatever flags their slots held.
			if (run <= 0)
			{
				break;
			}
			// A run longer than the frames still to fill would reach past the replay, so the load
			// fails.
			if (run > numFramesValid - f)
			{
				numFramesValid = 0;
				return false;
			}
			for(int i = f; i < f+run; ++i)
			{
				miscFrameData[(frameStart+i) % maxFrames] = data;
			}
			f += run;
		}
		Sentinel(stream);

		int numEvents = stream.ReadInt32();
		events.Clear();
		int t = 0;
		for(int i = 0; i < numEvents; ++i)
		{
			TimedEvent e = null;
			int type = stream.ReadByte();
			if(type == 1)
			{
				e = new SoundEvent();
			}
			else if(type == 2)
			{
				e = new waterSplash.SplashData();
			}
			else if (type == 3)
			{
				e = new MainHUD.ScoreEvent();
			}
			else if (type == 4)
			{
				e = new BigBallAnimator.ReplayEvent();
			}
			else
			{
				// Tag 0, or any unknown tag, carries nothing else, so it is skipped without
				// reading a time.
				continue;
			}
			// Deltas accumulate back to the absolute count of 1/50 s ticks written by SaveReplay.
			t += stream.Read7BitEncodedInt();
			e.m_Time = t/50.0f;
			e.Read(stream, serialiseVersion);
			events.Add(e);
		}
		Sentinel(stream);

		for(int i = 0; i < numFramesValid; ++i)
		{
			int idx = (frameStart+i) % maxFrames;

			frameTime[idx] = stream.ReadSingle();

			int off = idx * numTransforms;
			int numRecorded = stream.Read7BitEncodedInt();
			if (numRecorded < 0 || numRecorded > numTransforms)
			{
				numFramesValid = 0;
				return false;
			}
			// Recorded transforms are packed into the first slots of the frame. An object whose
			// path is not found still consumes its position and rotation, so the stream stays
			// aligned, and its slot holds null.
			for(int j = off; j < off+numRecorded; ++j)
			{
				frameData[j].transform = stream.ReadTransform();
				frameData[j].localPosition = stream.ReadVector3();
				frameData[j].localRotation = stream.ReadQuaternion();
			}
			// Remaining slots are emptied so poses from an earlier recording do not show through.
			for(int j = off + numRecorded; j < off+numTransforms; ++j)
			{
				frameData[j].transform = null;
			}
		}
		Sentinel(stream);
		return true;
	}
	
	/// <summary>
	/// Reallocates every buffer and discards recorded frames only when the count changes; events
	/// are kept.
	/// </summary>
	private void SetNumTransforms(int n)
	{
		if(n != numTransforms)
		{
			numTransforms = n;
			numFramesValid = 0;
			frameStart = 0;

			const int frameRate = 30;

			// 15 s at 30 frames per second gives 450 frames. The buffer holds a frame count, not a
			// duration, so recording faster than 30 frames per second covers less time.
			maxFrames = (int)(maximumReplayLength * frameRate);
			frameData = new FrameTransform[maxFrames * numTransforms];
			miscFrameData = new MiscFrameData[maxFrames];
			frameTime = new float[maxFrames];
		}
	}
	
	/// <summary>
	/// Newest minus oldest frame time; frameTime holds the absolute times passed to StartFrame.
	/// </summary>
	public float LengthInSeconds()
	{
		if(numFramesValid==0) return 0.0f;
		return frameTime[(frameStart+numFramesValid-1)%maxFrames] - frameTime[frameStart];
	}

	/// <summary>
	/// Absolute time of the newest frame, the clock that registered events are stamped with.
	/// </summary>
	public float CurrentTimeInSeconds()
	{
		if(numFramesValid==0) return 0.0f;
		return frameTime[(frameStart+numFramesValid-1)%maxFrames];
	}

	public void Clear()
	{
		frameStart = 0;
		numFramesValid = 0;
		events.Clear();
	}
	
	/// <summary>
	/// Drops frames and events stamped before an absolute time. Frames go from the front of the
	/// ring; events, being sorted, go as a prefix.
	/// </summary>
	public void ClearOlderThan(float seconds)
	{
		while(numFramesValid>0 && frameTime[frameStart] < seconds)
		{
			frameStart = (frameStart+1)%maxFrames;
			--numFramesValid;
		}
		int startIndex = 0;
		while(startIndex < events.Count && events[startIndex].m_Time < seconds)
		{
			++startIndex;
		}
		events.RemoveRange(0, startIndex);
	}

	/// <summary>
	/// Walks from the newest frame to the oldest. Once a frame without ragdoll is met, every older
	/// frame has its ragdoll flag cleared, so only the newest unbroken ragdoll run remains.
	/// Example: oldest to newest R,R,N,R,R becomes N,N,N,R,R.
	/// </summary>
	public void ClearOlderRagdoll()
	{
		if(numFramesValid <= 0)
		{
			return;
		}
		int index = (frameStart+numFramesValid-1)%maxFrames;
		bool cleared = false;
		while(true)
		{
			if (cleared)
			{
				miscFrameData[index].playerRagdolling = false;
			}
			else if (!miscFrameData[index].playerRagdolling)
			{
				cleared = true;
			}
			if (index == frameStart)
			{
				break;
			}
			index = (index + maxFrames - 1) % maxFrames;
		}
	}

	/// <summary>
	/// Trims frames and events stamped after an absolute time from the end, then returns the new
	/// current time, or 0 when nothing is left.
	/// </summary>
	public float ClearNewerThan(float seconds)
	{
		while(numFramesValid > 0)
		{
			int idx = (frameStart+numFramesValid-1) % maxFrames;
			if (frameTime[idx] <= seconds)
			{
				break;
			}
			--numFramesValid;
		}
		int startIndex = 0;
		while (startIndex < events.Count && events[events.Count-1-startIndex].m_Time > seconds)
		{
			++startIndex;
		}
		events.RemoveRange(events.Count-startIndex, startIndex);
		return CurrentTimeInSeconds();
	}

	/// <summary>
	/// Claims the next ring slot and must precede that frame's AddSample calls, which all write to
	/// thisFrameID. When the buffer is full the oldest frame is overwritten: with 450 frames and
	/// frameStart 0, the new frame takes slot 0 and frameStart moves to 1.
	/// </summary>
	public void StartFrame(float time)
	{
		activeReplay = this;
		thisFrameID = (frameStart+numFramesValid) % maxFrames;
		if(numFramesValid < maxFrames)
		{
			++numFramesValid;
		}
		else
		{
			frameStart = (frameStart+1) % maxFrames;
		}
		
		// Only transforms are reset; the mood, ragdoll and ghost flags keep the slot's old values
		// until the AddSample setters run.
		thisFrameTransform = 0;
		frameTime[thisFrameID] = time;

		// pre-invalidate all transforms for this frame until they are added
		for(int i =0; i<numTransforms;++i)
		{
			frameData[thisFrameID*numTransforms + i].transform = null;
		}
	}
	
	public void EndFrame()
	{
	}
	
	public void AddSample(ECharacterMood m)
	{
		miscFrameData[thisFrameID].playerMood = m;
	}

	public void AddSampleRagdolling(bool r)
	{
		miscFrameData[thisFrameID].playerRagdolling = r;
	}

	public void AddSampleIsGhost(bool _isGhost)
	{
		miscFrameData[thisFrameID].playerIsGhost = _isGhost;
	}

	/// <summary>
	/// Fills consecutive slots in list order, and samples beyond numTransforms are dropped.
	/// SetAtTime pairs slots by index between frames, so it blends matching objects only when each
	/// frame's lists come in the same order.
	/// </summary>
	public void AddSamples(List<UnityEngine.Transform> transforms)
	{
		foreach(Transform t in transforms)
		{
			if(thisFrameTransform < numTransforms)
			{
				FrameTransform f = new FrameTransform();
				f.transform = t;
				f.localPosition = t.localPosition;
				f.localRotation = t.localRotation;
				int fd = thisFrameID * numTransforms + thisFrameTransform;
				frameData[fd] = f;
			}
			++thisFrameTransform;
		}
	}
	
	/// <summary>
	/// Insertion from the end keeps events sorted by time; an event with the same time as existing
	/// ones goes after them.
	/// </summary>
	private void AddEvent(TimedEvent e)
	{
		int evtIdx = events.Count;
		while(evtIdx > 0 && events[evtIdx-1].m_Time > e.m_Time)
		{
			--evtIdx;
		}
		events.Insert(evtIdx, e);
	}

	public void RegisterSoundEvent(AudioClip sound)
	{
		SoundEvent se = new SoundEvent();
		se.m_Time = CurrentTimeInSeconds();
		se.m_Sound = sound;
		AddEvent(se);
	}
	/// <summary>
	/// Stamps the event at the newest frame's time plus the offset, so it can be scheduled ahead of
	/// the recording head.
	/// </summary>
	public void RegisterEvent(GameObject target, string msg, MiscEvent data, float timeOffset = 0.0f)
	{
		data.m_Time = CurrentTimeInSeconds() + timeOffset;
		data.m_Target = target;
		data.m_Message = msg;
		AddEvent(data);
	}
	
	/// <summary>
	/// Start and end are relative to the oldest frame. Each event in the half-open window [start,
	/// end) fires, found by a scan of the whole list.
	/// </summary>
	public void TriggerEvents(GameObject go, float startTime, float endTime)
	{
		if(numFramesValid==0) return;
		
		startTime += frameTime[frameStart];
		endTime += frameTime[frameStart];
		
		foreach(TimedEvent e in events)
		{
			if(startTime <= e.m_Time && e.m_Time < endTime)
			{
				e.Trigger(go);
			}
		}
	}
	
	/// <summary>
	/// Poses every recorded transform at a time relative to the oldest frame. Returns the ring
	/// index of the frame at or before that time, or -1 when empty; with fixedUpdate it only looks
	/// up the flags and moves nothing.
	/// </summary>
	public int SetAtTime(float seconds, out MiscFrameData misc, bool loadState, bool fixedUpdate = false)
	{
		activeReplay = this;
		if(numFramesValid == 0)
		{
			misc = new MiscFrameData();
			return -1;
		}
		seconds += frameTime[frameStart];
		int idxA = frameStart;
		int idxB = frameStart;
		
		// idxA ends on the last frame not after the target, and idxB on the first frame after it,
		// or on the newest frame when the target is past the end.
		for(int i = 0; i < numFramesValid; ++i)
		{
			int idx = (i + frameStart) % maxFrames;
			idxB = idx;
			if(frameTime[idx] > seconds)
			{
				break;
			}
			idxA = idx;
		}
		
		float delta = 0.0f;
		
		// Example: frames at 0.033 and 0.066 with a target of 0.05 give delta ≈ 0.515. Before the
		// first frame or after the last, both indices match, the times are equal and delta stays
		// 0.
		if(frameTime[idxB] > frameTime[idxA])
		{
			delta = (seconds - frameTime[idxA]) / (frameTime[idxB] - frameTime[idxA]);
			delta = Mathf.Clamp01(delta);
		}
		if (fixedUpdate)
		{
			misc = miscFrameData[idxA];
			return idxA;
		}

		int fdA = idxA * numTransforms;
		int fdB = idxB * numTransforms;
		
		for(int i = 0; i < numTransforms; ++i, ++fdA, ++fdB)
		{
			FrameTransform tA = frameData[fdA];
			FrameTransform tB = frameData[fdB];
			
			// Unity's bool test also treats destroyed objects as missing, so empty and stale slots
			// are skipped.
			if(tA.transform)
			{
				tA.transform.localPosition = Vector3.Lerp(tA.localPosition, tB.localPosition, delta);
				tA.transform.localRotation = Quaternion.Slerp(tA.localRotation, tB.localRotation, delta);
			}
		}

		misc = miscFrameData[idxA];
		return idxA;
	}

	private void Sentinel(Writer _stream)
	{
	}

	private void Sentinel(Reader _stream)
	{
	}
	
	
	/// <summary>
	/// Write(string) is overridden, so every string written to the body, including those written by
	/// events, goes through this one Writer's interning table.
	/// </summary>
	public class Writer : BinaryWriter
	{
		private Dictionary<string, int> m_stringIDs = new Dictionary<string, int>();
		public Writer(Stream s): base(s)
		{
		}
		
		public void Write7BitEncodedInt(int i)
		{
			base.Write7BitEncodedInt(i);
		}
		
		public void WriteByte(byte b)
		{
			base.Write(b);
		}
		
		public void Write(Vector3 v)
		{
			base.Write(v.x);
			base.Write(v.y);
			base.Write(v.z);
		}
		
		/// <summary>
		/// Only the sign of w is stored; Reader rebuilds its magnitude, which assumes a unit
		/// quaternion.
		/// </summary>
		public void Write(Quaternion q)
		{
			base.Write(q.x);
			base.Write(q.y);
			base.Write(q.z);
			base.Write(q.w < 0);
		}
		
		public void Write(GameObject go)
		{
			Write(go.transform);
		}
		
		/// <summary>
		/// Builds a path such as /Root/Child/Leaf from the hierarchy, then writes it as an interned
		/// string.
		/// </summary>
		public void Write(Transform t)
		{
			string trans = "/" + t.name;
			while(t.parent)
			{
				t = t.parent;
				trans = "/" + t.name + trans;
			}
			Write(trans);
		}
		
		/// <summary>
		/// The first use of a string writes a new ID (the table size) and then the string; later
		/// uses write just the ID. Reader mirrors this, so both sides must meet strings in the same
		/// order.
		/// </summary>
		public override void Write(string s)
		{
			if(m_stringIDs.ContainsKey(s))
			{
				Write7BitEncodedInt(m_stringIDs[s]);
			}
			else
			{
				int sid = m_stringIDs.Count;
				Write7BitEncodedInt(sid);
				m_stringIDs[s] = sid;
				base.Write(s);
			}
		}
	}
	
	public class Reader : BinaryReader
	{
		private Dictionary<int, string> m_strings = new Dictionary<int, string>();
		public Reader(Stream s): base(s)
		{
		}
		public int Read7BitEncodedInt()
		{
			return base.Read7BitEncodedInt();
		}
		
		public Vector3 ReadVector3()
		{
			Vector3 v;
			v.x = ReadSingle();
			v.y = ReadSingle();
			v.z = ReadSingle();
			return v;
		}
		
		public Quaternion ReadQuaternion()
		{
			Quaternion q = new Quaternion(0,0,0,0);
			q.x = ReadSingle();
			q.y = ReadSingle();
			q.z = ReadSingle();
			bool neg = ReadBoolean();
			// Example: x=y=z=0 with the sign bool false gives w=1.
			q.w = Mathf.Sqrt(1.0f - q.x*q.x - q.y*q.y - q.z*q.z) * (neg ? -1 : 1);
			return q;
		}
		
		/// <summary>
		/// An ID already seen returns the cached string without reading more; a new ID is followed
		/// by the full string.
		/// </summary>
		public override string ReadString()
		{
			int sid = Read7BitEncodedInt();
			if(!m_strings.ContainsKey(sid))
			{
				m_strings[sid] = base.ReadString();
			}
			return m_strings[sid];
		}
		
		public Transform ReadTransform()
		{
			GameObject go = ReadGameObject();
			return go ? go.transform : null;
		}
		public GameObject ReadGameObject()
		{
			string s = ReadString();
			
			// A leading slash makes GameObject.Find resolve the name as a path from the scene
			// root; it returns null if the object is absent or inactive.
			return GameObject.Find(s);
		}
	}
	/// <summary>
	/// m_Time is on the same absolute clock as frameTime; SaveReplay picks the type tag from the
	/// concrete type.
	/// </summary>
	public abstract class TimedEvent
	{
		public float m_Time;
		public abstract void Trigger(GameObject obj);
		public abstract void Read(Reader stream, int version);
		public abstract void Write(Writer stream, int version);
	}
	private class SoundEvent : TimedEvent
	{
		public AudioClip m_Sound;
		
		public override void Trigger(GameObject obj)
		{
			// Uses the object's own AudioSource, or a child's when it has none.
			AudioSource src = (obj.audio != null) ? obj.audio : obj.GetComponentInChildren<AudioSource>();
			if (src != null && m_Sound != null)
			{
				src.PlayOneShot(m_Sound);
			}
		}
		
		public override void Read(Reader stream, int version)
		{
			string soundName = stream.ReadString();
			// The clip is matched by name among the AudioClips currently loaded; if none matches,
			// m_Sound stays null and Trigger plays nothing.
			Object[] _sounds = Object.FindObjectsOfType(typeof(AudioClip));
			foreach(Object sound in _sounds)
			{
				if(sound.name == soundName)
				{
					m_Sound = sound as AudioClip;
					break;
				}
			}
		}
		
		public override void Write(Writer stream, int version)
		{
			stream.Write(m_Sound.name);
		}
	}
	
	public class MiscEvent : TimedEvent
	{
		public GameObject m_Target;
		public string m_Message;
		
		public override void Trigger(GameObject obj)
		{
			if(m_Target)
			{
				// The event itself is passed as the message argument; a target without a receiver
				// is ignored.
				m_Target.SendMessage(m_Message, this, SendMessageOptions.DontRequireReceiver);
			}
		}
		
		public override void Read(Reader stream, int version)
		{
			m_Target = stream.ReadGameObject();
			m_Message = stream.ReadString();
		}
		
		public override void Write(Writer stream, int version)
		{
			stream.Write(m_Target);
			stream.Write(m_Message);
		}
	}

	/// <summary>
	/// AreEqual decides where runs split in SaveReplay, so a field left out of it would be merged
	/// across frames and lost on save.
	/// </summary>
	public struct MiscFrameData
	{
		public ECharacterMood playerMood;
		public bool playerRagdolling;
		public bool playerIsGhost;
		public static bool AreEqual(MiscFrameData _lhs, MiscFrameData _rhs)
		{
			return _lhs.playerMood == _rhs.playerMood && _lhs.playerRagdolling == _rhs.playerRagdolling && _lhs.playerIsGhost == _rhs.playerIsGhost;
		}
	}

	/// <summary>
	/// A null transform marks an empty slot.
	/// </summary>
	private struct FrameTransform
	{
		public Transform		transform;
		public Vector3			localPosition;
		public Quaternion		localRotation;
	}
	
	private float maximumReplayLength = 15.0f;
}
