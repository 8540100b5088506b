/*
 * Plain row type for one attempt, keyed by a long Id. Its members match the property names in
 * SchedulerAttemptConfig and the JSON keys the repository reads.
 */
using System;
using CRUD.Core.Definitions;
using Newtonsoft.Json.Linq;

namespace CRUD.Models.SchedulerAttempt
{
  public class SchedulerAttemptEntity : IEntity<long>
  {
    public long Id { get; set; }
    public long Run_Id { get; set; }
    public int Number { get; set; }
    public long? Process_Id { get; set; }
    public DateTime Started_At { get; set; }
    public DateTime? Finished_At { get; set; }
    public string Status { get; set; }
    public JObject Error { get; set; }
  }
}
