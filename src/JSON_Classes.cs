using UnityEngine;
using System;

// json関連（DYMのserverパラメータを扱う用クラス）

/// <summary>
/// ModelクラスからSerever側に渡す用クラスたちはココに書く//
/// 基本Dictionaryの構造は
/// "返ってくる型":
///     { 
///       "code": "60_AS",
///       "no": "65",
///       "name": "Hello World!",
///       "type": "2",
///       "rariety": "3",
///       "hp": "33",
///       "atk": "26",
///       "rate": "100",
///       "cri": "20",
///       "def": "1",
///       "sp": "83",
///       "speed": "3",
///       "decomp": "1",
///     }　このフォーマットで記述
///
/// </summary>

//　JSONデータ(クラス)のリストを持つLISTのデータを扱うクラス（基本的に全てこの構造で良い）
[Serializable]
public class BELLATIX_MonsterList
{
  /// <summary>
  /// JsonUtility cannot read a top-level array, so the list sits under a "list" key.
  /// </summary>
  public System.Collections.Generic.List<DYM_Monster> list; 
}
//　最もシンプルなクラス　JSONデータのリストのみを扱うクラス
[Serializable]
public class StringList
{
  /// <summary>
  /// Same wrapper for a plain list of strings.
  /// </summary>
  public System.Collections.Generic.List<string> list; 
}
