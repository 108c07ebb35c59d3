// Stand-in for DOTween (DG.Tweening): the project only imports the namespace.
namespace DG.Tweening
{
}
