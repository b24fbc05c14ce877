/*
 * Holds ranking data: one player's points and position, a weekly list with its end time, and a
 * record with a user id and a version.
 */
using System.Collections.Generic;

public class Ranking
{
    public int IdUsuario;
    public int IdGlobalGames;
    public string Apelido;
    public string Foto;
    public int Pontos;
    public int Posicao;

    public class RankingSemanal
    {
        public List<Ranking> ListaRanking = new List<Ranking>();
        public long TempoFim;
    }

    public class RankingNovo
    {
        public int IdUsuario;
        public string Versao;
    }
}
