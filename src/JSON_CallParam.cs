/*
 * Builds a JSON POST body by hand, so that unset filters and sort are written as literal null.
 * Filters and sort keep key/value pairs in dictionaries, and each class writes its own pairs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// サーバ上のPHPにPOSTするときに、JsonUtilityを使うとnullを渡すことが出来ないのでエラーでうまく動かない//
/// そこでPOSTするためのパラメータを自作したJSONクラスに持たせるためクラスを用意
/// </summary>
[Serializable]
public class JSON_CallParam
{
  public int size; // 返ってくる結果の要素数。支障がなければ、とりあえず大きい数値を入れておく(Serverによって制限があるかも)
  public int page; // size数の群
  public JSON_Filters filters; // 検索条件(検索しない場合は基本nullでOKっぽい)
  public JSON_Sort sort; // 返ってくるレスポンスの順番

  /// <summary>
  /// A default instance yields {"size":100,"page":1,"filters":null,"sort":null}.
  /// </summary>
  public JSON_CallParam(int page = 1, int size = 100)
  {
    this.size = size;
    this.page = page;
  }
  // JSONパラメタ用のJSON文字列作成
  public string ToJson()
  {
    // Filters and sort are written as null until set.
    return "{\"size\":" + size + ",\"page\":" + page + ",\"filters\":" + (filters == null ? "null" : filters.ToJson()) + ",\"sort\":" + (sort == null ? "null" : sort.ToJson()) + "}";
  }
  /// <summary>
  ///　検索条件
  /// </summary>
  public void AddFilter(string key, string value)
  {
    if(this.filters == null)
    {
      filters = new JSON_Filters();
    }
    // Dictionary.Add throws on a repeated key, so each filter key can be added only once.
    filters.lists.Add(key, value);
  }

  // ソート条件
  public void SetSortAscending(string key)
  {
    // Every sort call replaces the previous sort, so only one key is ever sent.
    sort = new JSON_Sort();
    sort.lists.Add(key, 1);
  }
  public void SetSortDescending(string key)
  {
    sort = new JSON_Sort();
    sort.lists.Add(key, -1);
  }
}

[Serializable]
public class JSON_Filters
{
  public Dictionary<string, object> lists = new Dictionary<string, object>();
  public string ToJson()
  {
    string json = "{";
    // Despite its name, this flag is true once a pair has been written, so a comma goes before
    // every later pair.
    bool first = false;

    foreach (KeyValuePair<string, object> each in lists)
    {
      string qstr = "";//jsonか否かに文字列をくっつけて

      if (each.Value != null && each.Value.GetType() == typeof(string))
      {
        qstr = "\"";
        // A string starting with '{' is written unquoted as nested JSON. The value abc becomes
        // "key":"abc".
        if (each.Value.ToString().Length > 0 && each.Value.ToString()[0] == '{')
        {
          qstr = "";
        }
        json += (first ? "," : "") + "\"" + each.Key + "\":" + qstr + each.Value.ToString() + qstr;
      }
      else
      {
        // Non-string values use ToString, and null becomes null.
        json += (first ? "," : "") + "\"" + each.Key + "\":" + (each.Value == null ? "null" : each.Value.ToString());
      }
      first = true;
    }
    json += "}";//閉じる
    return json;
  }
}

//ソート処理
[Serializable]
public class JSON_Sort
{
  /// <summary>
  /// Same writer as JSON_Filters, but every string is quoted. SetSortAscending and
  /// SetSortDescending store only the ints 1 or -1.
  /// </summary>
  public Dictionary<string, object> lists = new Dictionary<string, object>();
  public string ToJson()
  {
    string json = "{";
    bool first = false;
    foreach (KeyValuePair<string, object> each in lists)
    {
      // SetSortDescending("no") produces {"no":-1}.
      if (each.Value.GetType() == typeof(string))
      {
        json += (first ? "," : "") + "\"" + each.Key + "\":" + "\"" + each.Value.ToString() + "\"";
      }
      else
      {
        json += (first ? "," : "") + "\"" + each.Key + "\":" + each.Value.ToString();
      }
      first = true;
    }
    json += "}";
    return json;
  }
}
