// Placeholder for the RivunoxFlightShadow shader, which the game loads by name; no renderer runs here.
