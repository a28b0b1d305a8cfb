/*
 * Finds earlier repeats of byte sequences in a trie of depth up to maxhloubka. vlozByte feeds
 * bytes in order, extending the root and each active node (the nodes for suffixes ending at the
 * previous byte), so nodes at minhloubka depth or deeper collect end positions of their sequence.
 * vyhledej walks the trie along the bytes at a position and returns an LzInx of backward offset
 * and length for the deepest usable node, or null.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace PdbConvertor.Core
{
    /// <summary>
    /// vzdalenost gets how many bytes back the match starts, delka the matched length.
    /// </summary>
    class LzInx
    {
        public int vzdalenost;
        public int delka;

        public LzInx(int v, int d)
        {
            vzdalenost = v;
            delka = d;
        }
    }

    class LzTrie
    {
        int maxhloubka;
        int maxdist;
        int minhloubka;
        Stav start;

        /// <summary>
        /// At most maxhloubka-1 active nodes can grow, plus the root, so arrays of maxhloubka
        /// entries suffice; the two arrays are swapped after each insert instead of being
        /// reallocated.
        /// </summary>
        Stav[] aktivniStavy;
        int ai;

        Stav[] naktivniStavy;
        int nai;

        public LzTrie(int maxhl, int maxd, int mind)
        {
            maxhloubka = maxhl;
            maxdist = maxd;
            minhloubka = mind;
            start = new Stav(0);
            aktivniStavy = new Stav[maxhloubka];
            naktivniStavy = new Stav[maxhloubka];
            ai = nai = 0;
        }

        public void vlozByte(byte b, int posice)
        {
            // vlozim novy znak (posice) do aktivnich stavu (listu u cesty)
            for (int i = 0; i < ai; i++)
            {
                aktivniStavy[i].Vloz(b, posice, ref naktivniStavy, maxhloubka, maxdist, minhloubka, ref nai);
            }
            // a take do startu
            start.Vloz(b, posice, ref naktivniStavy, maxhloubka, maxdist, minhloubka, ref nai);
            Stav[] temp = aktivniStavy;
            aktivniStavy = naktivniStavy;
            naktivniStavy = temp;
            ai = nai;
            nai = 0;
        }

        public LzInx vyhledej(Byte[] b, int pozice)
        {
            Stav s = start.vyhledej(b, pozice, 0, minhloubka, maxdist);

            if (s == null) return null;        /* neni nalezena nejmensi povolena mez */

            int vz = 0;         /* vzdalenost nalezeneho vyskytu */
            // Positions are end offsets, oldest first. Example: depth 3, positions 10 and 50,
            // pozice 60, maxdist 40: p=8 gives 52, which is too far, then p=48 gives 12, so the
            // result is (12, 3).
            for (int i = 0; i < s.pozice.Count; i++)
            {
                int p = s.pozice[i] - s.hloubka + 1;
                if (p > pozice) break; /* takove umisteni je nemozne */

                vz = pozice - p;
                if (vz < maxdist) break;
            }

            return new LzInx(vz, s.hloubka);
        }

        private class Stav
        {
            public int hloubka;
            Hashtable nasledne;
            public List<int> pozice;

            public Stav(int hloubka)
            {
                this.hloubka = hloubka;
                this.pozice = new List<int>(0);
                this.nasledne = new Hashtable();
            }

            public void pridejPosici(int posice, int maxdist)
            {
                pozice.Add(posice);
                // With four or more entries, if the newest is within maxdist of the one two before
                // it, the one between them is dropped: [5,100,130,150] with maxdist 60 becomes
                // [5,100,150].
                if (pozice.Count > 3 && pozice[pozice.Count - 1] - pozice[pozice.Count - 3] < maxdist)
                {
                    pozice.RemoveAt(pozice.Count - 2);
                }
            }

            public void Vloz(byte b, int posice, ref Stav[] aktivniStavy, int maxhloubka, int maxdist, int minhloubka, ref int nai)
            {
                if (hloubka < maxhloubka)
                {
                    Stav s = null;
                    if (!nasledne.ContainsKey(b))
                    {
                        nasledne[b] = s = new Stav(this.hloubka + 1);
                        if (s.hloubka >= minhloubka) s.pozice.Add(posice);
                    }
                    else
                    {
                        s = nasledne[b] as Stav;
                        if (s.hloubka >= minhloubka) s.pridejPosici(posice, maxdist);
                    }
                    aktivniStavy[nai++] = s;
                }
            }

            /// <summary>
            /// Returns the distance back from p to the first recorded end before p that is under
            /// maxdist away, or -1.
            /// </summary>
            public int jedostupnyz(int p, int maxdist)
            {
                for (int i = 0; i < pozice.Count; i++)
                {
                    if (pozice[i] >= p) break;
                    if (p - pozice[i] < maxdist) return (p - pozice[i]);
                }
                return -1;
            }

            /// <summary>
            /// The deepest child reaching minhloubka with an occurrence within maxdist wins;
            /// shallower nodes are tried as the recursion unwinds, and null means none, also past
            /// the end of b.
            /// </summary>
            public Stav vyhledej(byte[] b, int posice, int vhloubka, int minhloubka, int maxdist)
            {
                if (posice < b.Length)
                {
                    Stav s = nasledne[b[posice]] as Stav;
                    Stav vrat = null;

                    if (s == null)
                    {
                        if (vhloubka < minhloubka)
                        {
                            vrat = null;
                        }
                        else if (jedostupnyz(posice - 1, maxdist) > 0)
                        {
                            vrat = this;
                        }
                    }
                    else
                    {
                        vrat = s.vyhledej(b, posice + 1, vhloubka + 1, minhloubka, maxdist);
                        if (vrat == null && vhloubka + 1 >= minhloubka && s.jedostupnyz(posice, maxdist) > 0)
                        {
                            vrat = s;
                        }
                    }
                    return vrat;
                }
                else return null;
            }
        }
    }
}
