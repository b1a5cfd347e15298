/*
 * Builds a Validador, runs IniciarValidacion, then waits for a key before exiting.
 */
using System;

namespace ValidadorMIDERIO
{
    class program
    {
        static void Main(string[] args)
        {


            Validador v = new Validador();
            v.IniciarValidacion();

           
            Console.ReadKey();

        }
    }
}
