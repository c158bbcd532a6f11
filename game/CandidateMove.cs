/// <summary>
/// One legal move for the AI: a bone of its hand played onto a bone of the graph. Two moves are
/// equal when both bones are equal, so a set keeps one move per pair.
/// </summary>
public class CandidateMove
{
	private Bone selfBone;
	public Bone SelfBone { get { return selfBone; } set { selfBone = value; } }

	private Bone graphBone;
	public Bone GraphBone { get { return graphBone; } set { graphBone = value; } }

	public CandidateMove(Bone selfBone, Bone graphBone)
	{
		this.selfBone = selfBone;
		this.graphBone = graphBone;
	}

	public override bool Equals(object obj)
	{
		CandidateMove other = obj as CandidateMove;
		if ((object)other == null) return false;
		return selfBone == other.selfBone && graphBone == other.graphBone;
	}

	public override int GetHashCode()
	{
		return ((object)selfBone == null ? 0 : selfBone.GetHashCode()) * 31 + ((object)graphBone == null ? 0 : graphBone.GetHashCode());
	}

	public override string ToString()
	{
		return string.Format("{0} on {1}", selfBone, graphBone);
	}
}
