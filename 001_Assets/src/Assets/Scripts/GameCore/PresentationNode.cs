/*
 * Presentation step queued on a channel for a given time and length, with an action to run. Nodes
 * sort by time and then by a counter taken from PresentationQueue at construction, so nodes with
 * equal times keep their creation order; a null node sorts before any node.
 */
namespace BrisaTec.Ccg {
  using System;

  public class PresentationNode : IComparable<PresentationNode> {
    public IID iid;
    public PresentationChannel channel;
    public float time;
    public float length;
    public Action action;
    public int counter;

    public bool released = true;

    public PresentationNode(IID iid, PresentationChannel channel, float time, float length, Action action) {
      this.iid = iid;
      this.channel = channel;
      this.time = time;
      this.length = length;
      this.action = action;
      counter = PresentationQueue.IncrementCounter();
    }

    public int CompareTo(PresentationNode other)
    {
      if (other == null)
        return 1;

      if (this.time < other.time)
        return -1;
      else if (this.time > other.time)
        return 1;

      if (this.counter < other.counter)
        return -1;
      else if (this.counter > other.counter)
        return 1;

      return 0;
    }
  }
}
