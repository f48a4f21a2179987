// Stand-in for the ProBuilder2 editor package: PGExtensions names its math namespace but calls nothing of it.
namespace ProBuilder2.Math {
}
