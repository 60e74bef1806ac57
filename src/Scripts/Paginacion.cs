/*
 * Tracks a 1-based page over total items, stepping only within 1 to TotalPaginas, and gives the
 * slice as a start index and an exclusive end index. For example, 23 items at 10 per page make 3
 * pages, and page 3 spans 20 to 23. With 0 items there are 0 pages, and page 1 is both first and
 * last.
 */
using System;

/// <summary>
/// Páginas de una lista: la página actual empieza en 1; el índice final es exclusivo.
/// </summary>
public class Paginacion
{
    private readonly int total;
    private readonly int elementosPorPagina;

    public int PaginaActual { get; private set; }
    public int TotalPaginas => (total + elementosPorPagina - 1) / elementosPorPagina;

    public Paginacion(int total, int elementosPorPagina, int paginaActual)
    {
        this.total = total;
        this.elementosPorPagina = elementosPorPagina;
        PaginaActual = paginaActual;
    }

    public bool EsPrimeraPagina() => PaginaActual <= 1;
    public bool EsUltimaPagina() => PaginaActual >= TotalPaginas;

    public void SiguientePagina()
    {
        if (!EsUltimaPagina()) PaginaActual++;
    }

    public void PaginaAnterior()
    {
        if (!EsPrimeraPagina()) PaginaActual--;
    }

    public int ObtenerIndiceInicio() => (PaginaActual - 1) * elementosPorPagina;
    public int ObtenerIndiceFinal() => Math.Min(ObtenerIndiceInicio() + elementosPorPagina, total);
}
