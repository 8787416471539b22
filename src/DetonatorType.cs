/// <summary>
/// The eight detonator kinds, numbered from 0 in the toolbar's order: the value indexes the
/// toolbar slots, effect sounds and strike effects.
/// </summary>
public enum DetonatorType
{
	CrossDetonator = 0,
	StarDetonator = 1,
	CircleDetonator = 2,
	ArrowDetonator = 3,
	MirrorCrossDetonator = 4,
	MirrorStarDetonator = 5,
	MirrorCircleDetonator = 6,
	MirrorArrowDetonator = 7,
	DetonatorTypeUndefined = -1
}
