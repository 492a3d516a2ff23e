/*
 * Defines two expression nodes that each evaluate a subexpression. One wraps an ISEntity-producing
 * subexpression in the generic EvalSEntityToEntity base, closed over IEntity. The other evaluates
 * an entity and returns its MonoBehaviour's GameObject.
 */
using System;
using UnityEngine;
using UnityEngine.Scripting;
using BrisaTec;
using Random = System.Random;

namespace BrisaTec.Ccg
{
  [Preserve]
  class EvalSEntityToEntity : EvalSEntityToEntity<IEntity>
  {
    EvalSEntityToEntity() : base((IEval<ISEntity>)null) { }
    public EvalSEntityToEntity(IEval<ISEntity> subexpression) : base(subexpression) { }
  }

  [Preserve]
  class EvalGetGameObject : EvalUnaryBase<IEntity, GameObject>
  {
    EvalGetGameObject() : base(null) { }
    public EvalGetGameObject(IEval<IEntity> subexpression) : base(subexpression) { }

    public override GameObject Evaluate(ref SActivationContext context)
    {
      var e = Subexpression.Evaluate(ref context);
      if (XDebug.Verify(e != null))
      {
        var mb = e.ToMonoBehaviour();
        if (XDebug.Verify(mb != null))
          return mb.gameObject;
      }

      // This is reached when the entity or its MonoBehaviour is null, so callers get a null
      // GameObject.
      return null;
    }
  }
}
