// Placeholder for the RivunoxMist shader, which the game loads by name; no renderer runs here.
