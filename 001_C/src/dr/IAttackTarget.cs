using UnityEngine;
using Selection;

namespace dr
{
/*
Decription:
Target for think.Attack()
*/
public interface IAttackTarget
{
  // Target is valid now
  bool valid { get; }
  // Target position (default: feet betwee legs)
  Vector3 position { get; }
  // Target position (default: neck position)
  Vector3 headPosition { get; }
  // Target position (default: Chest position)
  Vector3 chestPosition { get; }

  //
  // Arguments:
  //  [amount] - value between 0..1
  //
  bool Hurt( float amount, Vector3 fromDirection, bool fragmentOnDeath );
  /// <summary>
  /// Same arguments as the overload above, plus showBlood to choose whether blood is shown.
  /// </summary>
  bool Hurt( float amount, Vector3 fromDirection, bool fragmentOnDeath, bool showBlood );

  bool Explode( float amount, Vector3 fromDirection );

  /// <summary>
  /// Takes no amount or direction, unlike Hurt and Explode.
  /// </summary>
  void HeadShot();
}
}
