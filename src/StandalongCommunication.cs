/*
 * Defines the result types handed to server callbacks, which cast the SCResult base to the type
 * they expect. SCR_ListMatchStats collects SCR_SingleStat rows, and the ToString overrides print
 * their single field in brackets for logging.
 */
using System.Collections.Generic;
using UnityEngine;

public class SCResult
{
}

public class SCR_SaveMatchStats : SCResult
{
}

public class SCR_SingleStat : SCResult
{
  public int rank;
  public string devID;
  public string name;
  public int elo;
  public int conf;
  public int cnt;
}

public class SCR_ListMatchStats : SCResult
{
  public List<SCR_SingleStat> results = new List<SCR_SingleStat>();
}

public class SCR_CheckNameResult : SCResult
{
  public bool found;

  public override string ToString()
  {
    return string.Format("[found={0}]", found);
  }
}

public class SCR_Position : SCResult
{
  public int pos;

  public override string ToString()
  {
    return string.Format("[pos={0}]", pos);
  }
}

public class SCR_VideoUrl : SCResult
{
  public string url;

  public override string ToString()
  {
    return string.Format("[url={0}]", url);
  }
}
