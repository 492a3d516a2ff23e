/*
 * Presentation schedules timed actions for the game's presentation layer and runs them on Unity
 * time. A Presentation collects PresentationNodes per IID at absolute times computed from its
 * begin plus its offsetTime cursor. Creating one registers it with the PresentationQueue
 * singleton, which nests it under whichever presentation is currently open. Presentations must be
 * disposed or cancelled innermost first, because Close and Cancel only act on the current one.
 * Dispose merges a nested presentation's timing into its parent, while a root's nodes are moved
 * into the queue, shifted later so they do not overlap queued nodes that share an IID and channel
 * bits. PresentationQueue.Update then fires node actions when their time arrives and keeps nodes
 * that have a length or are unreleased in a running list until they end.
 */
namespace BrisaTec.Ccg {
  using BrisaTec.Util;
  using System.Collections.Generic;
  using UnityEngine;

  public class Presentation : System.IDisposable {
    /// <summary>
    /// When sgame.IsPresentation is false this returns the shared inactive instance, so callers can
    /// use the result (for example in a using block) without checking for null.
    /// </summary>
    public static Presentation Build(SGame sgame, string desc="") {
      if(sgame.IsPresentation) {
        return new Presentation(desc);
      } else {
        return NullInstance;
      }
    }

    /// <summary>
    /// Built by the private constructor, so active stays false and it is never opened on the queue;
    /// every method that checks active returns early for it.
    /// </summary>
    public static Presentation NullInstance = new Presentation();

    public Presentation parent;
    public List<Presentation> children;

    /// <summary>
    /// Node times stored here are absolute Unity times, not relative to begin; merges and
    /// ShiftBeginTimeBackwards adjust them in place.
    /// </summary>
    public Dictionary<IID, List<PresentationNode>> nodes;

    /// <summary>
    /// Absolute start time; it can be pushed later by PresentationQueue.Open and by AddChild, but
    /// never earlier except through ShiftBeginTimeBackwards.
    /// </summary>
    public float begin;
    /// <summary>
    /// Cursor relative to begin where new nodes are placed; a closed child can move it forward when
    /// its own cursor ends later.
    /// </summary>
    public float offsetTime;

    public float CurrentTime {
      get { return offsetTime; }
    }

    public string DebugDesc {
      get { return ""; }
      set {}
    }

    private bool active;
    public bool IsActive { get { return active; } }


    private Presentation() { } // For null instance


    public Presentation(string desc) {
      active = true;
      begin = UnityEngine.Time.time;
      offsetTime = 0f;

      DebugDesc = desc;

      // Must run after begin is set, because Open raises begin to the queue's begin and may attach
      // this as a child of the open presentation.
      PresentationQueue.Instance.Open(this);
    }

    public void AddChild(Presentation child) {
      if(!active) {
        return;
      }

      child.parent = this;
      if(children == null) {
        children = new List<Presentation>();
      }
      children.Add(child);
      // A child never starts before the parent's cursor: parent begin 10 and offsetTime 2 turn a
      // child begin of 11 into 12.
      child.begin = XMath.Max(child.begin, begin + offsetTime);
    }

    public void RemoveChild(Presentation child) {
      if(!active) {
        return;
      }

      if(XDebug.Verify(children != null)) {
        children.Remove(child);
      }
    }

    public void Dispose() {
      if(!active) {
        return;
      }
      // Clearing active first makes a second Dispose or Cancel a no-op and stops further nodes
      // from being added.
      active = false;
      PresentationQueue.Instance.Close(this);
    }

    public void Cancel() {
      if(!active) {
        return;
      }
      active = false;
      // The queue detaches this from its parent's children, so MergeChildren never picks up its
      // nodes, and the parent becomes current again.
      PresentationQueue.Instance.Cancel(this);
    }

    public void MergeChildren() {
      if(!active) {
        return;
      }

      // Pulls every child's nodes into this presentation's timeline now and drops the children
      // list.
      PresentationQueue.MergeChildren(this);
    }

    //-------------------------------------------------

    private PresentationNode sequence(
      IID iid,
      PresentationChannel channel,
      float begin,
      float length,
      System.Action action,
      bool released=true
    ) {
      // Inactive presentations, including NullInstance, return null, so callers of Block and
      // Sequence must tolerate a null node.
      if(!active) {
        return null;
      }

      if(nodes == null) {
        nodes = new Dictionary<IID, List<PresentationNode>>();
      }

      List<PresentationNode> nodelist;
      if(!nodes.TryGetValue(iid, out nodelist)) {
        nodelist = new List<PresentationNode>();
        nodes.Add(iid, nodelist);
      }
      // Absolute time is this.begin plus offsetTime plus the relative begin: begin 5, offsetTime
      // 1.5 and a relative begin of 0.5 give 7.
      var node = new PresentationNode(iid, channel, this.begin + offsetTime + begin, length, action);
      // An unreleased node stays in the queue's running list after it ends, so IsBlocked keeps
      // reporting its channels until released is set.
      node.released = released;
      nodelist.Add(node);
      return node;
    }

    // Block channel(s) until the end of the presentation.
    public PresentationNode Block(
      IID iid,
      PresentationChannel channel,
      float begin = 0f,
      float length = 0f
    ) {
      // With the default zero length and no action, the node only occupies its channels while it
      // waits in the queue and when later merges compute offsets.
      return sequence(iid, channel, begin, length, null, true);
    }

    // Insert an action and blocks channel(s) until the end of the action.
    public PresentationNode Sequence(
      IID iid,
      PresentationChannel channel,
      float begin,
      float length,
      System.Action action
    ) {
      return sequence(iid, channel, begin, length, action, true);
    }

    // Insert an action and blocks channel(s) until the end of the action.
    public PresentationNode Sequence(
      IID iid,
      PresentationChannel channel,
      float begin,
      float length,
      bool release,
      System.Action action
    ) {
      return sequence(iid, channel, begin, length, action, release);
    }
 
    // Insert a wait node and blocks for presentation channels.
    public PresentationNode Sequence(
      IID iid,
      PresentationChannel channel,
      float begin,
      float length,
      bool released
    ) {
      return sequence(iid, channel, begin, length, null, released);
    }

    // Block all for a specified time frame.
    public PresentationNode Sequence(
      IID iid,
      float begin,
      float length,
      System.Action action
    ) {
      return sequence(iid, PresentationChannel.All, begin, length, action, true);
    }

    // Block channels for a specified time frame. Action is run once.
    public PresentationNode Sequence(
      IID iid,
      PresentationChannel channel,
      float begin,
      System.Action action
    ) {
      return sequence(iid, channel, begin, 0f, action, true);
    }

    // Block all for a specified time frame. Action is run once.
    public PresentationNode Sequence(
      IID iid,
      float begin,
      System.Action action
    ) {
      return sequence(iid, PresentationChannel.All, begin, 0f, action, true);
    }

    //-------------------------------------------------

    public float GetLastNodeEndTime(System.Func<IID, PresentationChannel, bool> filter=null) {
      if(!active) {
        return 0f;
      }
      var retVal = begin;
      if(nodes != null) {
        foreach(var kv in nodes) {
          foreach(var node in kv.Value) {
            if(filter == null || filter.Invoke(node.iid, node.channel)) {
              var t = node.time + node.length;
              if(t > retVal) {
                retVal = t;
              }
            }
          }
        }
      }
      return retVal - begin;
    }

    public void SetCurrentTime(float timeOffset) {
      if(!active) {
        return;
      }
      offsetTime = timeOffset;
    }

    public void IncrementCurrentTime(float timeOffset) {
      if(!active) {
        return;
      }
      offsetTime += timeOffset;
    }

    /// <summary>
    /// Does not check active: it moves begin, every node and, recursively, every child earlier by
    /// the same amount, leaving offsetTime unchanged so the cursor moves with them.
    /// </summary>
    public void ShiftBeginTimeBackwards(float shiftTime=0) {
      if(!XDebug.Verify(shiftTime >= 0)) {
        return;
      }

      begin -= shiftTime;

      if(nodes != null) {
        foreach(var nodelist in nodes.Values) {
          foreach(var node in nodelist) {
            node.time -= shiftTime;
          }
        }
      }

      if(children != null) {
        foreach(var child in children) {
          child.ShiftBeginTimeBackwards(shiftTime);
        }
      }
    }

    /// <summary>
    /// Children are merged first so their nodes count; the cursor then lands at the last node's end
    /// plus timeOffset, clamped at 0.
    /// </summary>
    public void UpdateTimeToCurrent(float timeOffset=0) {
      if(!active) {
        return;
      }
      MergeChildren();
      var t = GetLastNodeEndTime();
      SetCurrentTime(XMath.Max(0f, t+timeOffset));
    }

    public void UpdateTimeToCurrent(System.Func<IID, PresentationChannel, bool> filter) {
      if(!active) {
        return;
      }
      MergeChildren();
      SetCurrentTime(GetLastNodeEndTime(filter));
    }
  }


 
  /// <summary>
  /// Singleton that the most recently constructed instance replaces. It tracks the open
  /// presentation stack through current and each presentation's parent, and holds pending and
  /// running nodes.
  /// </summary>
  public class PresentationQueue {
    private int counter;

    private Presentation current;
    /// <summary>
    /// Earliest start time for presentations opened from here on; only UpdateTimeToCurrent raises
    /// it.
    /// </summary>
    private float begin;

    private PriorityQueue<PresentationNode> pqueue = new PriorityQueue<PresentationNode>();
    private List<PresentationNode> running = new List<PresentationNode>();

    private static PresentationQueue instance;

    public PresentationQueue() {
      instance = this;
    }

    public static PresentationQueue Instance {
      get { return instance; }
    }

    public static bool IsInstantiated {
      get { return instance != null; }
    }

    public static int IncrementCounter() {
      // Returns the value before incrementing; requires an instance to exist.
      return instance.counter++;
    }

    public Presentation Current { get { return current; } }

    public bool Empty {
      get { return current == null && pqueue.Count == 0 && running.Count == 0; }
    }

    public void Open(Presentation presentation) {
      if(current != null) {
        current.AddChild(presentation);
      }
      current = presentation;
      // Opening does not reset the parent's cursor; the new presentation just cannot start before
      // the queue's begin.
      presentation.begin = XMath.Max(presentation.begin, begin);
    }

    public void Cancel(Presentation presentation) {
      if(!XDebug.Verify(presentation == current)) {
        return;
      }
      if(presentation.parent != null) {
        presentation.parent.RemoveChild(presentation);
      }
      // For a root presentation this leaves current null.
      current = presentation.parent;
    }

    public void Close(Presentation presentation) {
      if(!XDebug.Verify(presentation == current)) {
        return;
      }
      if(presentation.parent == null) {
        // A root presentation's nodes go to the pending queue and current is cleared; nested ones
        // only pass their cursor up.
        mergeToTrunk(presentation);
      } else {
        current = presentation.parent;

        // Parent cursor moves to the child's end if later: child begin 10 plus offset 3 is 13,
        // parent begin 8 plus offset 2 is 10, so parent offsetTime becomes 5.
        if(presentation.begin + presentation.offsetTime > current.begin + current.offsetTime) {
          current.offsetTime = presentation.begin + presentation.offsetTime - current.begin;
        }
      }
    }

    /// <summary>
    /// Only IIDs present in both sides are compared; the largest per-IID shift wins.
    /// </summary>
    private static float calculateOffset(Presentation presentation, Dictionary<IID, List<PresentationNode>> dest) {
      var offset = 0f;

      if(presentation.nodes == null || dest == null) {
        return offset;
      }

      foreach(var kv in presentation.nodes) {
        List<PresentationNode> values;
        if(dest.TryGetValue(kv.Key, out values)) {
          offset = XMath.Max(offset, calculateOffset(presentation.begin, kv.Value, values));
        }
      }
      return offset;
    }

    /// <summary>
    /// For each pair with the same iid and any shared channel bit where src starts before dest
    /// ends, the shift is dest end minus src start: dest at 4 with length 2 and src at 5 give 1.
    /// </summary>
    private static float calculateOffset(float begin, List<PresentationNode> srclist, List<PresentationNode> destlist) {
      var offset = 0f;
      if(srclist == null || destlist == null) {
        return offset;
      }
      foreach(var src in srclist) {
        foreach(var dest in destlist) {
          if(src.iid == dest.iid && (src.channel & dest.channel) != 0) {
            if(src.time < dest.time+dest.length) {
              offset = XMath.Max(offset, (dest.time+dest.length - src.time));
            }
          }
        }
      }
      return offset;
    }

    public static void MergeChildren(Presentation presentation) {
      if(presentation.children != null) {
        foreach(var child in presentation.children) {
          // child.parent may already been overridden
          XDebug.Verify(child.parent == presentation);
          // mergeToParent merges the child's own children first, so nesting collapses depth-first
          // into this presentation.
          mergeToParent(child);
        }
        presentation.children = null;
      }
    }

    private static void mergeToParent(Presentation presentation) {
      MergeChildren(presentation);
      var parent = presentation.parent;
      if(parent.nodes == null) {
        // An empty parent takes the child's dictionary as it is: no shift is applied and the
        // offsetTime transfer below is skipped.
        parent.nodes = presentation.nodes;
      } else {
        // One offset is applied to all the child's nodes so their spacing relative to each other
        // is kept.
        var offset = calculateOffset(presentation, parent.nodes);
        if(presentation.nodes != null) {
          foreach(var kv in presentation.nodes) {
            List<PresentationNode> nodelist;
            if(!parent.nodes.TryGetValue(kv.Key, out nodelist)) {
              nodelist = new List<PresentationNode>();
              parent.nodes.Add(kv.Key, nodelist);
            }
            foreach(var node in kv.Value) {
              node.time += offset;
              nodelist.Add(node);
            }
          }
        }

        // Transfer artificial time increments from the subpresentation to the parent.
        if(presentation.offsetTime > 0f) {
          var t = presentation.begin + presentation.offsetTime;
          if(t > parent.begin + parent.offsetTime) {
            parent.offsetTime = t - parent.begin;
          }
        }
      }
      // The child gives up its nodes, including the dictionary just handed to the parent.
      presentation.nodes = null;
    }

    private void mergeToTrunk(Presentation presentation) {
      MergeChildren(presentation);
      if(presentation.nodes != null) {
        // Snapshot of pending and running nodes grouped by iid, used only for the overlap check.
        var queue = Instance.GetQueue();
        var offset = calculateOffset(presentation, queue);
        foreach(var kv in presentation.nodes) {
          foreach(var node in kv.Value) {
            node.time += offset;
            pqueue.Add(node);
          }
        }
      }
      presentation.nodes = null;
      current = null;
    }

    public Dictionary<IID, List<PresentationNode>> GetQueue() {
      var dest = new Dictionary<IID, List<PresentationNode>>();
      foreach(var node in pqueue) {
        List<PresentationNode> nodelist;
        if(!dest.TryGetValue(node.iid, out nodelist)) {
          nodelist = new List<PresentationNode>();
          dest.Add(node.iid, nodelist);
        }
        nodelist.Add(node);
      }
      foreach(var node in running) {
        List<PresentationNode> nodelist;
        if(!dest.TryGetValue(node.iid, out nodelist)) {
          nodelist = new List<PresentationNode>();
          dest.Add(node.iid, nodelist);
        }
        nodelist.Add(node);
      }
      return dest;
    }

    public float GetLastTime(System.Func<IID, PresentationChannel, bool> filter=null) {
      var retVal = 0f;

      foreach(var v in pqueue) {
        if(filter == null || filter.Invoke(v.iid, v.channel)) {
          retVal = XMath.Max(v.time+v.length, retVal);
        }
      }
      foreach(var v in running) {
        if(filter == null || filter.Invoke(v.iid, v.channel)) {
          retVal = XMath.Max(v.time+v.length, retVal);
        }
      }
      return retVal;
    }

    public bool IsBlocked(IID iid, PresentationChannel channel) {
      foreach(var v in pqueue) {
        if(iid == IID.Invalid || iid == v.iid) {
          if((v.channel & channel) != 0) {
            return true;
          }
        }
      }
      foreach(var v in running) {
        if(iid == IID.Invalid || iid == v.iid) {
          if((v.channel & channel) != 0) {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Lets presentations opened later start no earlier than the end of anything already queued or
    /// running.
    /// </summary>
    public void UpdateTimeToCurrent() {
      begin = XMath.Max(begin, GetLastTime());
    }

    public void Update() {
      // Every pending node whose time has come is popped in one call, and its action runs exactly
      // once.
      while(pqueue.Count > 0 && Time.time >= pqueue.Min.time) {
        var node = pqueue.Pop();
        if(node.action != null) {
          node.action();
        }
        // Zero-length released nodes are dropped right after their action; others wait in running.
        if(node.length > 0f || !node.released) {
          running.Add(node);
        }
      }
      // Iterating backwards keeps RemoveAt from skipping entries.
      for(var i=running.Count-1; i>=0; --i) {
        if(running[i].time + running[i].length <= Time.time && running[i].released) {
          running.RemoveAt(i);
        }
      }
    }
  }
}
