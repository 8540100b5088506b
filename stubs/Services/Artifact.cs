// Stand-in for the platform's Artifact model (CRUD.Models.Artifact): the row shape that the process
// tree reads an artifact's layer from.
namespace CRUD.Models.Artifact
{
    public class ArtifactEntity
    {
        public string Layer { get; set; }
    }
}
