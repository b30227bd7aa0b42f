/*
 * Holds a major.minor version, parsed from dotted or comma text, printable, and comparable with
 * other versions or a float. Ordering checks Major first and Minor only on a tie.
 */
using System;
using UnityEngine;

[Serializable]
public struct GameVersion {
  public int       Major;
  public int       Minor;
  public static GameVersion Current = new GameVersion( CurrentBundle.version );

  public GameVersion( int _major, int _minor )
  {
    Major = _major;
    Minor = _minor;
  }
  public GameVersion( string _line )
  {
    var parts = _line.Split( new char[] { '.', ',' } );

    // Text like "2.7" or "2,7" gives Major 2, Minor 7; int.Parse throws on non-numeric parts.
    Major           = int.Parse( parts.Get( 0, "1" ) );
    Minor           = int.Parse( parts.Get( 1, "0" ) );
  }

  public bool IsDefined()
  {
    return Major + Minor > 0;
  }
  public override string ToString()
  {
    return Major + "." + Minor;
  }
  public static bool operator == ( GameVersion _ver, float _number )
  {
    // Minor becomes a fraction by dividing by ten to the power of its digit count: 5 gives 0.5, 12
    // gives 0.12, 10 gives 0.1, so 1.10 equals 1.1f.
    float fraction = _ver.Minor > 0 ? _ver.Minor / Mathf.Pow( 10f, Mathf.Floor( Mathf.Log10( _ver.Minor ) ) + 1 ) : 0f;
    return Math.Abs(_ver.Major + fraction - _number ) < 0.001;
  }
  public static bool operator != ( GameVersion _ver, float _number )
  {
    return !( _ver == _number );
  }
  public override bool Equals(object obj)
  {
    if( obj is GameVersion )
      return this == (GameVersion)obj;

    return base.Equals (obj);
  }

  public override int GetHashCode ()
  {
    return base.GetHashCode ();
  }
  public static bool operator == ( GameVersion _lhs, GameVersion _rhs )
  {
    return _lhs.Major == _rhs.Major && _lhs.Minor == _rhs.Minor;
  }
  public static bool operator != ( GameVersion _lhs, GameVersion _rhs )
  {
    return !( _lhs == _rhs );
  }
  public static bool operator >= ( GameVersion _lhs, GameVersion _rhs )
  {
    return _lhs > _rhs || _lhs == _rhs;
  }
  public static bool operator <= ( GameVersion _lhs, GameVersion _rhs )
  {
    return _lhs < _rhs || _lhs == _rhs;
  }
  public static bool operator > ( GameVersion _lhs, GameVersion _rhs )
  {
    // && binds tighter than ||: true when Major is larger, or Majors match and Minor is larger,
    // e.g. 2.0 > 1.9.
    return _rhs.Major == _lhs.Major && _lhs.Minor > _rhs.Minor || _lhs.Major > _rhs.Major;
  }
  public static bool operator < ( GameVersion _lhs, GameVersion _rhs )
  { 
    return _rhs > _lhs;
  }
}
