namespace BrisaTec.Ccg
{
	/// <summary>
	/// How an ability is written in the visual history: the verb (cast, act, discard; local_ when only its owner sees it)
	/// and the parts shown (a = actor, v = verb/ability, o = object/target, ult = ultimate).
	/// </summary>
	public enum HistoryFormat
	{
		none,
		cast_avo,
		act_av,
		act_ao,
		act_avo,
		act_ult,
		local_act_av,
		local_act_ao,
		local_act_avo,
		local_act_ult,
		discard_voa,
	}
}
