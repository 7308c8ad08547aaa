public enum CarouselType
{
	Generic,
	CrossPromo,
	Sale,
	WatchToEarn,
	ChallengeGame,
	Machine
}
