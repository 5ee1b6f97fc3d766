/* Replaces the native chess engine library "ia": hands each position to Debian's stockfish over UCI. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

static FILE *to_sf, *from_sf;

static void start(void)
{
	int in[2], out[2];
	pipe(in);
	pipe(out);
	if (fork() == 0) {
		dup2(in[0], 0);
		dup2(out[1], 1);
		close(in[1]);
		close(out[0]);
		execl("/usr/games/stockfish", "stockfish", (char *)0);
		_exit(127);
	}
	close(in[0]);
	close(out[1]);
	to_sf = fdopen(in[1], "w");
	from_sf = fdopen(out[0], "r");
	fprintf(to_sf, "uci\n");
}

/* Reads lines until one starts with word; the line is left in buf. */
static int wait_for(const char *word, char *buf, int n)
{
	fflush(to_sf);
	while (fgets(buf, n, from_sf))
		if (strncmp(buf, word, strlen(word)) == 0)
			return 1;
	return 0;
}

static int bit(uint64_t b, int sq) { return (b >> sq) & 1; }

static int square(const char *s) { return (s[0] - 'a') + 8 * (s[1] - '1'); }

void PluginInit(const unsigned char *book)
{
}

int64_t PluginPlay(int level, uint64_t pions, uint64_t tours, uint64_t cavals, uint64_t fous, uint64_t reine,
	uint64_t roi, uint64_t blacks, uint64_t whites, uint64_t passant,
	int petitBlancs, int grandBlancs, int petitNoirs, int grandNoirs, int white, int noise)
{
	char fen[128], buf[512], *p = fen;
	const char *promos = " qnrb";
	int skill = level * 5 - noise;

	for (int r = 7; r >= 0; r--) {
		int empty = 0;
		for (int f = 0; f < 8; f++) {
			int sq = f + 8 * r;
			char c = bit(pions, sq) ? 'p' : bit(tours, sq) ? 'r' : bit(cavals, sq) ? 'n'
				: bit(fous, sq) ? 'b' : bit(reine, sq) ? 'q' : bit(roi, sq) ? 'k' : 0;
			if (!c) {
				empty++;
				continue;
			}
			if (empty)
				*p++ = '0' + empty;
			empty = 0;
			*p++ = bit(whites, sq) ? c - 32 : c;
		}
		if (empty)
			*p++ = '0' + empty;
		if (r)
			*p++ = '/';
	}
	*p++ = ' ';
	*p++ = white ? 'w' : 'b';
	*p++ = ' ';
	/* A right is only written when its king and rook still stand at home, as the FEN reader requires. */
	char *rights = p;
	uint64_t wr = tours & whites, br = tours & blacks;
	if (petitBlancs && bit(roi & whites, 4) && bit(wr, 7)) *p++ = 'K';
	if (grandBlancs && bit(roi & whites, 4) && bit(wr, 0)) *p++ = 'Q';
	if (petitNoirs && bit(roi & blacks, 60) && bit(br, 63)) *p++ = 'k';
	if (grandNoirs && bit(roi & blacks, 60) && bit(br, 56)) *p++ = 'q';
	if (p == rights)
		*p++ = '-';
	*p++ = ' ';
	if (passant) {
		/* The marked square may be the pawn or the square behind it: its file and the side to move suffice. */
		int f = __builtin_ctzll(passant) % 8;
		*p++ = 'a' + f;
		*p++ = white ? '6' : '3';
	} else
		*p++ = '-';
	strcpy(p, " 0 1");

	if (!to_sf) {
		start();
		wait_for("uciok", buf, sizeof buf);
	}
	skill = skill < 0 ? 0 : skill > 20 ? 20 : skill;
	fprintf(to_sf, "setoption name Skill Level value %d\nposition fen %s\nisready\n", skill, fen);
	wait_for("readyok", buf, sizeof buf);
	fprintf(to_sf, "go movetime %d\n", 50 + 100 * level);
	if (!wait_for("bestmove", buf, sizeof buf) || strncmp(buf + 9, "(none)", 6) == 0)
		return 0;
	const char *m = buf + 9;
	int promo = m[4] > ' ' ? (int)(strchr(promos, m[4]) - promos) : 0;
	return square(m) | square(m + 2) << 8 | promo << 16;
}
